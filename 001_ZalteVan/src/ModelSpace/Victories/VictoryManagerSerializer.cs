/*
 * Saves the victory history in a single binary file. Each call reads the whole file, and Add
 * appends one entry and then rewrites the file in full. A missing file reads as an empty history.
 * Reading goes through a binder that admits only the expected types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Linq;

namespace ZalteVan.ModelSpace.Victories
{
  public static class VictoryManagerSerializer
  {
    public static void Add(Victory victory)
    {
      VictoryManager vm = Read();
      if (vm == null) return;

      vm.Add(victory);
      // FileMode.Create in Write truncates the old file, so the full list must be read first or
      // earlier victories would be lost.
      Write(vm);
    }

    public static IOrderedEnumerable<Victory> GetHighScoreList(string scenarioName)
    {
      VictoryManager vm = Read();
      if (vm == null) return null;

      return vm.GetHighScoreList(scenarioName);
    }    

    private static void Write(VictoryManager vm)
    {
      string fileName = ZalteVan.Application.AppPath.VictoryFile;

      BinaryFormatter bf = new BinaryFormatter();
      using (Stream ws = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
      {
        bf.Serialize(ws, vm);
      }
    }


    private static VictoryManager Read()
    {
      string fileName = ZalteVan.Application.AppPath.VictoryFile;

      VictoryManager vm;
      // Deserialization errors, including a type the binder refuses, are not caught here and reach
      // the caller.
      if (File.Exists(fileName))
      {
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new VictoryBinder();
        using (Stream rs = File.OpenRead(fileName))
        {
          vm = (VictoryManager)bf.Deserialize(rs);
        }
      }
      else
      {
        vm = new VictoryManager();
      }
      return vm;
    }

    private sealed class VictoryBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type != null && IsAllowed(type)) return type;
        throw new SerializationException("Unexpected type in victory file: " + typeName);
      }

      /// <summary>
      /// Admits primitives, strings, List&lt;T&gt; of admitted types, arrays of any of these, and
      /// types from this assembly; e.g. List&lt;Victory&gt; passes, while a Dictionary is refused.
      /// </summary>
      private static bool IsAllowed(Type type)
      {
        while (type.IsArray) type = type.GetElementType();
        if (type.IsPrimitive || type == typeof(string)) return true;
        if (type.IsGenericType)
        {
          if (type.GetGenericTypeDefinition() != typeof(List<>)) return false;
          return type.GetGenericArguments().All(IsAllowed);
        }
        return type.Assembly == typeof(VictoryManager).Assembly;
      }
    }
  }
}
