/*
 * Builds, once on first use, a catalogue holding one instance of every IMapTile type found in the
 * loaded assemblies, plus a sublist of those whose IsPlaceableInEditor returns true. Both lists
 * are exposed as read-only views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Lib;

namespace ZalteVan.ModelSpace.Map
{
  static class AllTiles
  {
    private static readonly List<IMapTile> _List;
    private static readonly List<IMapTile> _EditorList;
    
    static AllTiles()
    {
      _List = new List<IMapTile>();
      _EditorList = new List<IMapTile>();

      Type iPieceType = typeof(IMapTile);
      
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        try
        {
          foreach (Type type in assembly.GetTypes())
          {
            if (iPieceType.IsAssignableFrom(type))
            {
              // Only types with a public parameterless constructor are instantiated; the interface
              // itself has none and is skipped here.
              var constructorInfo = type.GetConstructor(new Type[0]);
              if (constructorInfo != null)
              {
                var obj = constructorInfo.Invoke(null);
                var pieceRule = (IMapTile)obj;
                _List.Add(pieceRule);
                if (pieceRule.IsPlaceableInEditor())
                {
                  _EditorList.Add(pieceRule);
                }
              }
            }
          }
        }
        catch (ReflectionTypeLoadException e)
        {
          // If an assembly's types cannot all be loaded, GetTypes throws, the message is logged
          // and that whole assembly is skipped.
          LogFile.Instance.Log(@"Exception: " + e.Message);
        }
      }
    }

    public static ReadOnlyCollection<IMapTile> List
    {
      // Returns a read-only wrapper over the live list, not a copy.
      get { return _List.AsReadOnly(); }
    }

    public static ReadOnlyCollection<IMapTile> EditorList
    {
      get { return _EditorList.AsReadOnly(); }
    }
  }
}
