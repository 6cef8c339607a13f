// Replacement of I2 Localization: Localize, which shows its term's translation on the Text or TextMesh it targets.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc {
	public class Localize : MonoBehaviour {
		public string mTerm;
		public Object mTarget;

		void OnEnable() {
			OnLocalize();
		}

		public void OnLocalize() {
			if (string.IsNullOrEmpty(mTerm)) return;
			string translation = LocalizationManager.GetTermTranslation(mTerm);
			if (string.IsNullOrEmpty(translation)) return;
			if (mTarget == null) {
				Text found = GetComponent<Text>();
				mTarget = found != null ? (Object)found : GetComponent<TextMesh>();
			}
			Text text = mTarget as Text;
			TextMesh mesh = mTarget as TextMesh;
			if (text != null) text.text = translation;
			else if (mesh != null) mesh.text = translation;
		}
	}
}
