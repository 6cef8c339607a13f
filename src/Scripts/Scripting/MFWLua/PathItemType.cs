// What a query path item names: a GameObject, a Component, a property, or a value to put.
namespace MFQueryLanguage {
	public enum PathItemType {
		GameObject,
		Component,
		Property,
		Value
	}
}
