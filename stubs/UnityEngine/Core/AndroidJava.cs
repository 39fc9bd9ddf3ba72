// Stand-in for Unity's Android bridge: finds the stand-in of a Java class by its full name and calls it by reflection.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly Type type;
		internal readonly object instance;

		internal AndroidJavaObject(Type type, object instance) { this.type = type; this.instance = instance; }
		public AndroidJavaObject(string className, params object[] args)
		{
			type = FindClass(className);
			instance = Activator.CreateInstance(type, Unwrap(args));
		}
		internal static Type FindClass(string className)
		{
			// The name is looked up among loaded .NET assemblies, then in one named Plugins, where
			// Unity resolves a Java class through JNI.
			Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(x => x != null)
				?? Assembly.Load("Plugins").GetType(className);
			if (t == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
			return t;
		}
		static object[] Unwrap(object[] args)
		{
			return (args ?? new object[0]).Select(a => a is AndroidJavaObject ? ((AndroidJavaObject)a).instance ?? a : a).ToArray();
		}
		static T Wrap<T>(object result)
		{
			if (typeof(T) == typeof(AndroidJavaObject) && !(result is AndroidJavaObject))
				return result == null ? default(T) : (T)(object)new AndroidJavaObject(result.GetType(), result);
			return result == null ? default(T) : (T)result;
		}
		internal object CallMember(object target, string methodName, object[] args)
		{
			object[] a = Unwrap(args);
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			// The first public method with that name and argument count is taken, where Unity
			// matches the Java signature of the argument types.
			MethodInfo m = type.GetMethods(flags).FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == a.Length);
			if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + type.FullName + "." + methodName);
			try { return m.Invoke(target, a); }
			catch (TargetInvocationException e) { throw e.InnerException; }
		}
		object GetField(object target, string fieldName)
		{
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			FieldInfo f = type.GetField(fieldName, flags);
			if (f != null) return f.GetValue(target);
			PropertyInfo p = type.GetProperty(fieldName, flags);
			if (p == null) throw new Exception("java.lang.NoSuchFieldError: " + fieldName);
			return p.GetValue(target, null);
		}
		void SetField(object target, string fieldName, object value)
		{
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			type.GetField(fieldName, flags).SetValue(target, value is AndroidJavaObject ? ((AndroidJavaObject)value).instance : value);
		}

		public void Call(string methodName, params object[] args) { CallMember(instance, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Wrap<T>(CallMember(instance, methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { CallMember(null, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Wrap<T>(CallMember(null, methodName, args)); }
		public T Get<T>(string fieldName) { return Wrap<T>(GetField(instance, fieldName)); }
		public void Set<T>(string fieldName, T value) { SetField(instance, fieldName, value); }
		/// <summary>
		/// Does nothing; Unity releases the Java reference here.
		/// </summary>
		public virtual void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(FindClass(className), null) { }
	}
}
