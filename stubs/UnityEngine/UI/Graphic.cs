// Stand-in for Unity's UI Graphic and MaskableGraphic: colour, material and the canvas renderer's colour, cross-faded over frames.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultGraphicMaterial;
		[SerializeField] protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		Coroutine m_Fade;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material { get { return m_Material != null ? m_Material : s_DefaultGraphicMaterial ?? (s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"))); } set { m_Material = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				CanvasRenderer r = GetComponent<CanvasRenderer>();
				// Unity's Graphic requires a CanvasRenderer, so one is always present there. This
				// stub adds one the first time this property is read on an object that has none.
				return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
			}
		}

		// Nothing is drawn, so there is no mesh or material to rebuild.
		public virtual void SetAllDirty() { }
		public virtual void SetMaterialDirty() { }

		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			CrossFade(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
		}

		void CrossFade(Color target, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
		{
			CanvasRenderer r = canvasRenderer;
			Color from = r.GetColor();
			Color to = new Color(useRGB ? target.r : from.r, useRGB ? target.g : from.g, useRGB ? target.b : from.b, useAlpha ? target.a : from.a);
			if (m_Fade != null)
				StopCoroutine(m_Fade);
			m_Fade = null;
			if (duration <= 0f || !isActiveAndEnabled)
				r.SetColor(to);
			else
				m_Fade = StartCoroutine(Fade(r, from, to, duration, ignoreTimeScale));
		}

		IEnumerator Fade(CanvasRenderer r, Color from, Color to, float duration, bool ignoreTimeScale)
		{
			for (float t = 0f; t < duration; )
			{
				yield return null;
				t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				r.SetColor(Color.Lerp(from, to, t / duration));
			}
			m_Fade = null;
		}
	}

	public abstract class MaskableGraphic : Graphic { }
}
