/*
 * A static hot item with no behaviour beyond what HotItem provides.
 */
namespace Water.Items {
	public class HotTriangleStatic1 : HotItem {
		
	}
}
