/*
 * Opens every ".hexmap" file in the custom maps folder, clearing the scene before each one, so the
 * last map opened is the one left loaded.
 */
using System.IO;
using ZalteVan.Application;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Map;

namespace ZalteVan.ModelSpace.Command
{
	public class OpenAllCustomMaps_Command: ICommand
	{
		public OpenAllCustomMaps_Command(GameScene scene, MapController mapController)
		{
			Executor = new Invoker(() =>
				{
					var files = Directory.GetFiles(AppPath.CustomMapsPath);
					foreach (var file in files)
					{
						if (file.EndsWith(@".hexmap"))
						{
							scene.Clear();
							mapController.OpenMap(file);
						}
					}
				});
		}
	}
}
