/*
 * An item that holds a TextMeshPro text reference and nothing more.
 */
using TMPro;

namespace Water {
	public class Label : Items.Item {
		public TextMeshPro text;
	}
}
