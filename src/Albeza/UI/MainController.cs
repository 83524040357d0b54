/////////////////////////////////////////////////////////////////
//
//  Callback receiver for Main Scene.
//
/////////////////////////////////////////////////////////////////

using UnityEngine;
using UnityEngine.UI;

namespace Albeza.UI
{
	/// <summary>
	/// A scene-scoped singleton for the main scene; its Start has an empty body.
	/// </summary>
	public class MainController : Five.SceneSingleton<MainController>
	{	
		private void Start()
		{
		
		}
	}
}
