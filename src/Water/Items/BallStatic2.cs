/*
 * A static ball level item that adds nothing to the Item base.
 */
namespace Water.Items {
	public class BallStatic2 : Item {
	}
}
