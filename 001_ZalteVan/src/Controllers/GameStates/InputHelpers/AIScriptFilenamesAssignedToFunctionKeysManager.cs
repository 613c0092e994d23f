/*
 * Holds the twelve function keys F1–F12 and an AI script filename for each, matched by index. It
 * saves and restores the filenames as XML in the settings file. KeyList is marked XmlIgnore, so
 * only StringList is written. Open copies a deserialized instance's arrays over this one.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ZalteVan.Application;
using ZalteVan.Properties;

using Microsoft.Xna.Framework.Input;

namespace ZalteVan.Controllers.GameStates.InputHelpers
   {
   [Serializable]
   public class AIScriptFilenamesAssignedToFunctionKeysManager
      {
      [XmlIgnore]
      public Keys[] KeyList;
      public string[] StringList;

      public AIScriptFilenamesAssignedToFunctionKeysManager()
         {
         // Index i maps to function key i+1, so GetKey(0) returns F1 and GetKey(11) returns F12.
         KeyList = new[] { Keys.F1, Keys.F2, Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12 };
         // All twelve entries stay null until they are set or loaded.
         StringList = new string[12];
         }

      public Keys GetKey( int keyIndex )
         {
         // All three accessors reject indices outside 0–11 with ArgumentOutOfRangeException.
         if( keyIndex < 0 || keyIndex >= 12 )
            {
            throw new ArgumentOutOfRangeException( "keyIndex" );
            }
         return KeyList[ keyIndex ];
         }

      public void SetFilename( int keyIndex , string value )
         {
         if( keyIndex < 0 || keyIndex >= 12 )
            {
            throw new ArgumentOutOfRangeException( "keyIndex" );
            }
         StringList[ keyIndex ] = value;
         }

      // Get
      public string GetFilename( int keyIndex )
         {
         if( keyIndex < 0 || keyIndex >= 12 )
            {
            throw new ArgumentOutOfRangeException( "keyIndex" );
            }
         return StringList[ keyIndex ];
         }

      // Save
      public void Save()
         {
         try
            {
            // FileMode.Create truncates or creates the file, so each save replaces the whole
            // settings file.
            using ( var fs = File.Open( AppPath.SettingsFile , FileMode.Create , FileAccess.Write ) )
               {
               // the serializer

               XmlSerializer xmlSerializer = new XmlSerializer( typeof( AIScriptFilenamesAssignedToFunctionKeysManager ) );
               xmlSerializer.Serialize( fs , this );
               fs.Close();
               }
            }
         catch ( DirectoryNotFoundException )
            {
            // Only a missing directory is caught and shown to the user; other IO exceptions
            // propagate to the caller.
            System.Windows.Forms.MessageBox.Show(Resources.AIScriptFilenamesAssignedToFunctionKeysManager_Save_Error__Settings_directory_not_found_);
            }
         }

      // Open
      public void Open()
         {
         AIScriptFilenamesAssignedToFunctionKeysManager blob = null;

         try
            {
            // A missing file or directory is caught below, which leaves the current values
            // unchanged.
            using ( var fs = File.Open( AppPath.SettingsFile , FileMode.Open , FileAccess.Read ) )
               {
               try
                  {
                  XmlSerializer xmlSerializer = new XmlSerializer( typeof( AIScriptFilenamesAssignedToFunctionKeysManager ) );
                  // Deserialization failures surface as InvalidOperationException and are
                  // swallowed. An as-cast to a different type also yields null.
                  blob = xmlSerializer.Deserialize(fs) as AIScriptFilenamesAssignedToFunctionKeysManager;
                  //suppress random errors on older d.not framework
                  }
               catch ( System.NotImplementedException )
                  {
                  }
               catch ( System.InvalidOperationException )
                  {
                  }
               // When nothing was loaded, the existing keys and filenames remain as they were.
               if (blob == null)
                  {
                  return;
                  }
               // The deserializer builds blob with the parameterless constructor, so its KeyList
               // is F1–F12 again. A saved StringList longer than twelve would make CopyTo throw.
               blob.KeyList.CopyTo( KeyList , 0 );
               blob.StringList.CopyTo( StringList , 0 );

               }
            }
         catch ( FileNotFoundException )
            {
            }
         catch ( System.IO.DirectoryNotFoundException )
            {
            }
         }
      }
   }
