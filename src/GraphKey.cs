using UnityEngine;
using System;
using UnityEngine.UI;

public class GraphKey : MonoBehaviour {
    
    // Data containers for external readers.
    [Serializable]
    public class KeyValue {
        public Color colour;
        public String name;
    }

    // Prefab containing only a UI text widget.
    public Text keyTemplate;

    internal void AddEntry(KeyValue input) {
        Text key = Instantiate(keyTemplate);
        key.name = input.name.Replace(" ", string.Empty);
        key.transform.SetParent(transform);
        key.transform.localScale = Vector3.one;
        key.text = input.name;
        key.color = input.colour;
    }
}
