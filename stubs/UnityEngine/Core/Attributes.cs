// Engine stand-in: the attributes the game's scripts carry (inspector hints, RequireComponent, ...).
using System;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	public class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute {
		public readonly string header;
		public HeaderAttribute(string header) => this.header = header;
	}
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : PropertyAttribute {
		public readonly float min, max;
		public RangeAttribute(float min, float max) {
			this.min = min;
			this.max = max;
		}
	}
	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : PropertyAttribute {
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
	}
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class SpaceAttribute : PropertyAttribute {
		public readonly float height;
		public SpaceAttribute() => height = 8f;
		public SpaceAttribute(float height) => this.height = height;
	}
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MultilineAttribute : PropertyAttribute {
		public readonly int lines;
		public MultilineAttribute() => lines = 3;
		public MultilineAttribute(int lines) => this.lines = lines;
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		/// <summary>
		/// Takes only one type here; Unity also has constructors for two and three types, kept in
		/// m_Type1 and m_Type2.
		/// </summary>
		public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	// The script execution order of a class: scripts of a higher order get their event functions after the others.
	[AttributeUsage(AttributeTargets.Class)]
	public class DefaultExecutionOrder : Attribute {
		public int order { get; }
		public DefaultExecutionOrder(int order) => this.order = order;
	}
	[AttributeUsage(AttributeTargets.Method)] public sealed class ImageEffectOpaque : Attribute { }
}
