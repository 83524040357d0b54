/*
 * A static hot item that uses only the contact behaviour inherited from HotItem.
 */
namespace Water.Items {
	public class HotBallStatic1 : HotItem {
		
	}
}
