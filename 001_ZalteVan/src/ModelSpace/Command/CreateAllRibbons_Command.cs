/*
 * Rebuilds every map ribbon in one command. Its Executor first empties the ribbon manager and
 * then, in turn, builds dirt roads, paved roads, rivers and tank traps, each with its own map
 * query, texture and width, keeping each pass's coordinates in a public list. Walls are built
 * last.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.Controllers;
using ZalteVan.DORVADEX._3DConstruction;

namespace ZalteVan.ModelSpace.Command
{
	public class CreateAllRibbons_Command : ICommand
	{
		/// <summary>
		/// These four lists stay null until Executor runs, and each run replaces them.
		/// </summary>
		public List<Vector3> RoadCoordList;
		public List<Vector3> PavedRoadCoordList;
		public List<Vector3> RiverCoordList;
		public List<Vector3> TankTrapCoordList;

		public CreateAllRibbons_Command(
			GraphicsDeviceManager gdm, ContentManager cm, IHexMap map,
			Terrain terrain, RibbonManager rm)
		{
			Executor = () =>
				{
					// Clearing must come first, because every later pass adds to the same manager.
					rm.Clear();//get rid of the old ribbons

					var cmd = new CreateRoadRibbons_Command(
						gdm, cm, map, terrain, rm,map.GetRoad,
						new RibbonData(Ribbon.RibbonType.Road, @"Textures\Ribbons\DirtRoad01"));
					cmd.Execute();
					RoadCoordList = cmd.RoadCoordList;

					cmd = new CreateRoadRibbons_Command(
						gdm, cm, map, terrain, rm, map.GetPavedRoad,
						new RibbonData(Ribbon.RibbonType.Road, @"Textures\Ribbons\PavedRoad01"));
					cmd.Execute();
					PavedRoadCoordList = cmd.RoadCoordList;

					cmd = new CreateRoadRibbons_Command(
						gdm, cm, map, terrain, rm, map.GetRiver,
						new RibbonData(Ribbon.RibbonType.Road, @"Textures\Ribbons\River01") { Width = 0.6f });
					cmd.Execute();
					RiverCoordList = cmd.RoadCoordList;

					cmd = new CreateRoadRibbons_Command(
						gdm, cm, map, terrain, rm, map.GetTankTrap,
						new RibbonData(Ribbon.RibbonType.Road, @"Textures\Ribbons\TankTrap01") { Width = 2.5f }, true);
					cmd.Execute();
					TankTrapCoordList = cmd.RoadCoordList;

					var cmdWall = new CreateWallRibbons_Command(gdm, cm, map, rm);
					cmdWall.Execute();
				};
		}
	}
}
