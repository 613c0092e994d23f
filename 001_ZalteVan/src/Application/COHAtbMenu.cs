/*
 * Builds the paged scenario menu from the .scenario files in the content folder. Each file becomes
 * an item whose display name drops the extension and turns underscores into spaces, sorted by that
 * name. Each item loads its scenario and shows a preview picture when one exists. Every twelve
 * items start a new page window, linked to the previous page by next and previous items. The last
 * page ends with a link back to the backup menu.
 */
using System;
using System.IO;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;

using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.ViewSpace.Menus;
using ZalteVan.DORVADEX.Diagnostic;
using ZalteVan.DORVADEX.Sorting;

namespace ZalteVan.Application
   {

   internal class COHAtbMenu : GameMenu
      {

      public COHAtbMenu( GameScene gameScene ) : base( gameScene ) { }

      // Add Scenario Files To Menu
      // Add scenario files
      protected override void AddScenarioFilesToMenu( MenuWindow menuMain, MenuWindow backupMenu, MenuWindow addToMenu, string contentPath, GraphicsDevice device )
         {
         // Items added to the current page; reset to zero each time a page is closed at twelve.
         int numFilesInColumn = 0;

         // Get the files
         DirectoryInfo directory = new System.IO.DirectoryInfo( contentPath );
         var files = directory.GetFiles();

         // Pick the scenario files
         var mapfilelist = from f in files
                           where f.Extension == ".scenario"
                           select new { Name = f.Name.Replace( ".scenario", "" ).Replace( "_", " " ), f.FullName };

         // Sort files
         var sortedmapfilelist = mapfilelist.ToArray();

         // Numeric string compare
         System.Collections.IComparer comparer = new AlphanumComparatorFast();

         // Array.Sort with a lambda lets the anonymous-typed items be ordered only by their
         // display Name through the comparer.
         Array.Sort( sortedmapfilelist,
           ( x , y ) =>
               {
                 return comparer.Compare( x.Name, y.Name );
               } );

         // Menu to use when adding items, when one column fills up
         foreach ( var scenario in sortedmapfilelist )
            {
            // Replace acts on the whole full path, so a preview file named like
            // ...\Map_A_Intro_00.png is looked up next to ...\Map_A.scenario.
            string file = scenario.FullName.Replace( ".scenario", "_Intro_00.png" );
            Texture2D image = null;
            // Without a graphics device or a preview file the item is added with a null image.
            if ( File.Exists( file ) && device != null )
               {
               image = Texture2D.FromFile( device , file );
               }
            addToMenu.AddMenuItem( scenario.Name , menuMain , OnLoadScenario , new MenuEventArgs { Filename = scenario.FullName }, image );

            numFilesInColumn++;
            // The twelfth item closes the page, so items 1–12 land on the first window and item 13
            // on the next. If the last file is the twelfth, the new page gets only its navigation
            // items.
            if ( numFilesInColumn >= 12 )
               {
               MenuWindow oldMenu = addToMenu;
               MenuWindow newMenu = new MenuWindow( MenuFont , addToMenu.MenuTitle , BackgroundImage );
               GameMenuWindows.Add( newMenu );
               addToMenu = newMenu;
               // Blank self-linked item that spaces the navigation links below the scenarios.
               oldMenu.AddMenuItem( "" , oldMenu );
               oldMenu.AddMenuItem( Properties.Resources.COHAtbMenu_AddScenarioFilesToMenu_Next_Page , newMenu );
               oldMenu.AddMenuItem( Properties.Resources.COHAtbMenu_AddScenarioFilesToMenu_Back_to_Play_Game , backupMenu );
               // A new page starts with Previous and a spacer, so its scenario items follow them.
               newMenu.AddMenuItem( Properties.Resources.COHAtbMenu_AddScenarioFilesToMenu_Previous_Page , oldMenu );
               newMenu.AddMenuItem( "" , newMenu );
               numFilesInColumn = 0;
               }
            }
         // Put a back to Main Menu on the bottom of the menu
         addToMenu.AddMenuItem( "" , addToMenu );
         addToMenu.AddMenuItem( Properties.Resources.COHAtbMenu_AddScenarioFilesToMenu_Back_to_Play_Game , backupMenu );
         }


      }

   }
