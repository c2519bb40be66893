// Stand-in for TextMesh Pro (TMPro.TMP_Text): keeps the text and how it is set; lays out and draws nothing; not TextMesh Pro's code.
using UnityEngine.UI;
using UnityEngine;

namespace TMPro {
	public abstract class TMP_Text : MaskableGraphic {
		string value = "";

		public virtual string text {
			get { return value; }
			set { this.value = value ?? ""; }
		}

		public float fontSize { get; set; } = 36f;
		public FontStyles fontStyle { get; set; }
		public TextAlignmentOptions alignment { get; set; }
		public Vector4 margin { get; set; }
	}
}
