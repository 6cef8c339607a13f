// Whether a query reads a value (Get) or assigns one (Put).
namespace MFQueryLanguage {
	public enum QueryAction {
		Get,
		Put
	}
}
