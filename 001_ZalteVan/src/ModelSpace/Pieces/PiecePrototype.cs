/*
 * Keeps a registry of unit prototypes, each read from an XML file in its own folder under
 * Data\Units, and hands out configured clones of them. LoadContent must run first. It collects the
 * Piece subclasses from the loaded assemblies and checks every unit XML against the hash list in
 * UnitKeys.xml, throwing on a mismatch. It then stores the content manager and graphics device and
 * reads one prototype per folder. MakePiece clones a prototype, initialises it and, unless asked
 * not to, attaches models through LoadModels. LoadModels loads the prototype's own models once per
 * name and then builds the clone's flavor models through ModelManager, which callers must set
 * beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security;
using System.Reflection;
using System.Windows.Forms;
using ZalteVan.DORVADEX.StringStuff;
using ZalteVan.DORVADEX.Crypto;
using ZalteVan.DORVADEX.Serializers;

using ZalteVan.Controllers.Reports;
using Microsoft.Xna.Framework.Content;
using ZalteVan.Properties;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.Application;
using System.Security.Cryptography;



using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ZalteVan.ModelSpace.Pieces {
/// <summary>
/// Pairs a unit folder name with the hash string computed from that folder's XML file; one entry
/// per folder in UnitKeys.xml.
/// </summary>
[Serializable]
public class FileAndHash {

  public string Filename;
  public string Hash;

    public FileAndHash(string filename, string hash) {
        Filename = filename;
        Hash = hash;
    }

    public FileAndHash() {}
}

/// <summary>
/// Root object that is written to and read from UnitKeys.xml.
/// </summary>
[Serializable]
public class FileAndHashList {
  public List<FileAndHash> List = new List<FileAndHash>();
}


public static class PiecePrototype {
  private const string UnitDataKey = "<unit-data-key>";
  /// <summary>
  /// Keyed by unit folder name, which may differ from the piece's MasterName; filled only by
  /// LoadContent.
  /// </summary>
  private static readonly Dictionary<string, Piece> _Prototypes = new Dictionary<string, Piece>();
  /// <summary>
  /// Names whose prototype models, mugshot and chit have already been loaded, so
  /// LoadPrototypeModelsIfNecessary does that work once per name.
  /// </summary>
  private static readonly Dictionary<string, bool> _LoadedModelsAlreadyDict = new Dictionary<string, bool>();
  private static readonly List<Type> _TypesOfPieces = new List<Type>();
  /// <summary>
  /// Content and Device are captured by LoadContent and reused by MakePiece and LoadModels, so
  /// those fail or draw nothing useful if called before it.
  /// </summary>
  static ContentManager Content;
  /// <summary>
  /// Receives the master name each time LoadModels finishes adding models to a piece.
  /// </summary>
  public static Subject ModelLoadSubject = new Subject();
  /// <summary>
  /// Cache behind GetPieceWithoutModel: one shared instance per master name.
  /// </summary>
  static Dictionary<string, Piece> _pieceWithoutModelDictionary = new Dictionary<string,Piece>();

  public static ModelManager ModelManager {get; set;}


  static GraphicsDevice Device;


  public static void LoadContent(ContentManager content, GraphicsDevice device) {
    Assembly[] assemblyArray = AppDomain.CurrentDomain.GetAssemblies();
    foreach (Assembly assembly in assemblyArray) {
      Type[] types = assembly.GetTypes();

      // Takes every type assignable to Piece except Piece itself; CreateClassWithTypename searches
      // this list later.
      foreach (var pieceType in types.Where(pt => typeof(Piece).IsAssignableFrom(pt) && (pt != typeof(Piece)))) {
          _TypesOfPieces.Add(pieceType);
      }
    }

    // This next bit is the encrypted data that resists cheating.  First reads list of hashes.
    bool goodhashes = VerifyUnitHashes();
    // And then the XML files must be checked vs. hashes.

    if (!goodhashes) {
      // Thrown before Content and Device are stored, so no prototypes exist after a failed check.
      throw new SecurityException("Unit data validation failed.");
    }


    Content = content;
    // Now load the XML data in all subdirectories of the unit name directory.
    Device = device;
    DirectoryInfo di = new DirectoryInfo(@"Data\Units\");
    DirectoryInfo[] subdirs = di.GetDirectories();
    // The .svn filter matches the one in BuildUnitHashes and VerifyUnitHashes, so the same set of
    // folders is hashed, checked and loaded.
    foreach (DirectoryInfo dir in subdirs.Where(x => x.Name != ".svn")) {
      string name = dir.Name;
      Piece p = Piece.NewPieceForPrototype(name);
      // ReadXml can replace p through the ref parameter; a null result leaves that folder
      // unregistered.
      Piece.ReadXml(ref p, @"Data\Units\" + name);
      if (p != null) {
        _Prototypes[name] = p;
      }
    }
  }


  /// <summary>
  /// Runs for the prototype, not for a clone. The lookup by name throws KeyNotFoundException for a
  /// name that is not a key of _Prototypes.
  /// </summary>
  static void LoadPrototypeModelsIfNecessary(ContentManager content, GraphicsDevice device, string name, string dataPath) {
    bool loadedModelsAlready;
    if (_LoadedModelsAlreadyDict.TryGetValue(name, out loadedModelsAlready)) {
      if (loadedModelsAlready) {
        return;
      }
    }

    Piece prototype = _Prototypes[name];

    // Load the primary model.
    string basemodelname = prototype.ModelName;
    SuperModel baseModel;
    FlavorModel baseFlavorPiece;
    if (!String.IsNullOrEmpty(basemodelname)) {
      // MedRes wins when both detail modes are on.
      if (GodMode.MedRes3DModels) {
        basemodelname = Make3DMedResModelName(basemodelname);
      }
      else
        if (GodMode.LowRes3DModels) {
          basemodelname = Make3DLowResModelName(basemodelname);
        }
      baseModel = ModelManager.AddModel(content, @"", basemodelname);
      baseFlavorPiece = new FlavorModel(baseModel, Matrix.CreateTranslation(0.0f, 0f, 0f), prototype);
      prototype.FlavorHolder.AddFlavorPiece(baseFlavorPiece);
    }

    int i = 0;
    int n = prototype.FlavorPieceDescriptionList.Count;

    float angle = 0;
    // Spreads flavor models evenly on a circle of radius 1.5. For example, n = 4 gives steps of
    // π/2 and offsets (1.5,0), (0,1.5), (-1.5,0), (0,-1.5) in x and z. The angle advances only
    // when a model loads, so failed loads leave no gap.
    float angleIncrement = ((float)n) == 0 ? 0 : (float)(2*Math.PI)/ ((float)n);
    foreach (FlavorPieceDescription desc in prototype.FlavorPieceDescriptionList) {
      string modelname = desc.ModelName;
      if (GodMode.MedRes3DModels) {
        modelname = Make3DMedResModelName(modelname);
      }
      else
        if (GodMode.LowRes3DModels) {
          modelname = Make3DLowResModelName(modelname);
        }
      var sm = ModelManager.AddModel(content, @"", modelname);
      if (sm != null) {
        // Load flavor model with offset.
        // Default will be an arc in north hemisphere above west pole.
        float x = (float)(Math.Cos(angle)*1.5f);
        float y = (float)(Math.Sin(angle)*1.5f);

        Matrix offset = Matrix.CreateTranslation(x, 0, y);
        FlavorModel flavorPiece = new FlavorModel(sm, offset, prototype);
        prototype.FlavorHolder.AddFlavorPiece(flavorPiece);
        i++;
        angle+=angleIncrement;
      }
    }

    if (!String.IsNullOrEmpty(basemodelname)) {
      // Inserted after the loop so the base model is not placed on the circle; IgnorePlacement
      // marks it for later placement code. Because of the loaded-once guard, this insert happens
      // once per name.
      prototype.FlavorPieceDescriptionList.Insert(0, new FlavorPieceDescription(basemodelname) {
        IgnorePlacement = true
      });
    }
    // Format strings with a {0} placeholder; in 2D-counter mode the mugshot comes from the chit
    // image instead.
    string mugshotoption = ((prototype.IsSosPiece)?@"Data\SOS_Units\{0}\{0}_Mugshot.png":@"Data\Units\{0}\{0}_Mugshot.png");
    if (OptionManager.Instance.IsUsing2DCounters()) {
        mugshotoption = (((prototype.IsSosPiece)?@"Data\UnitDecals\SOS_Chits\{0}.png":@"Data\UnitDecals\Chits\{0}.png"));
    }
    prototype.LoadMugshot(null, device, mugshotoption);
    string decalfilename = ((prototype.IsSosPiece)?@"Data\UnitDecals\SOS_Chits\{0}.png":@"Data\UnitDecals\Chits\{0}.png");
    prototype.LoadChitImage(null, device, decalfilename);
    _LoadedModelsAlreadyDict[name] = true;
  }

  /// <summary>
  /// Get the mugshot from the prototype produced from the given mastername.  Does not create a new one!
  /// It just grabs the prototype that you should NOT TOUCH.
  /// </summary>
  /// <param name="mastername"></param>
  /// <returns></returns>
  public static Texture2D GetMugshot(string mastername) {
    Piece p;
    // TryGetValue leaves p null for an unknown name, so the method returns null.
    _Prototypes.TryGetValue(mastername, out p);
    if (p != null) {
      return p.MugshotImage;
    }
    return null;
  }

  public static Texture2D GetChitImage(string mastername) {
    Piece p;
    _Prototypes.TryGetValue(mastername, out p);
    if (p != null) {
      return p.ChitImage;
    }
    return null;
  }

  // Build a list of hashes associated with the unit directories.
  // Baked hash list is saved to UnitKeys.xml
  static private void BuildUnitHashes() {
    FileAndHashList fahlist = new FileAndHashList();
    DirectoryInfo di = new DirectoryInfo(@"Data\Units\");
    DirectoryInfo[] subdirs = di.GetDirectories();
    foreach (DirectoryInfo dir in subdirs.Where(x => x.Name != ".svn")) {
      string filepath = string.Format(@"{0}{1}\{1}.xml", @"Data\Units\", dir.Name);
      string data = StringUtil.ReadTextFile(filepath);
      string hash = StringCrypto.EncryptStringAes(data, UnitDataKey);
      string hashvalue = HashUtil.GetMd5Sum(hash);
      FileAndHash fah = new FileAndHash(dir.Name, hashvalue);
      fahlist.List.Add(fah);
    }
    XmlSerializer<FileAndHashList> fahserializer = new XmlSerializer<FileAndHashList>();
    fahserializer.Write(@"..\..\..\Data\Units\UnitKeys.xml", fahlist);
  }

  ///<summary>
  /// Verify that all unit data files are valid by checking all hashes in the keys file.
  ///</summary>
  static private bool VerifyUnitHashes() {
    XmlSerializer<FileAndHashList> fahserializer = new XmlSerializer<FileAndHashList>();
    var fahlist = fahserializer.Read(@"Data\Units\UnitKeys.xml");
    if (fahlist == null) {
      return false;
    }

    DirectoryInfo di = new DirectoryInfo(@"Data\Units\");
    DirectoryInfo[] subdirs = di.GetDirectories();
    foreach (DirectoryInfo dir in subdirs.Where(x => x.Name != ".svn")) {
      string filepath = string.Format(@"{0}{1}\{1}.xml", @"Data\Units\", dir.Name);
      string data = StringUtil.ReadTextFile(filepath);
      string encrypted = StringCrypto.EncryptStringAes(data, UnitDataKey);
      string hash = HashUtil.GetMd5Sum(encrypted);
      if (!fahlist.List.Any(x => ((x.Hash == hash) && (x.Filename == dir.Name)))) {
        return false;
      }
    }
    return true;
  }

  public static Piece MakePiece(string masterName) {
    return MakePiece(masterName, false);
  }

  public static Piece MakePieceWithoutModels(string masterName) {
    return MakePiece(masterName, true);
  }

  /// <summary>
  /// A null name returns null before the ModelManager check. The mugshot and chit image are loaded
  /// even when noModels is true, using the Device captured by LoadContent. An unknown name shows a
  /// message box and returns null.
  /// </summary>
  public static Piece MakePiece(string masterName, bool noModels) {
    if (masterName == null) {
      return null;
    }
    if (ModelManager == null) {
        throw new ArgumentNullException("modelManager");
    }
    Piece p;
    if (_Prototypes.TryGetValue(masterName, out p)) {
      Piece p2 = p.Clone();
      // Unlike CreateClassWithTypename, a clone gets both its strategy and its events initialised.
      p2.InitializeStrategy();
      p2.InitializeEvents();
      if (!noModels) {
        LoadModels(p2);
      }
      string mug2 = ((p2.IsSosPiece) ? @"Data\UnitDecals\SOS_Chits\{0}.png" : @"Data\UnitDecals\Chits\{0}.png");
      string mugshotoption = ((p2.IsSosPiece) ? @"Data\SOS_Units\{0}\{0}_Mugshot.png" : @"Data\Units\{0}\{0}_Mugshot.png");
      if (OptionManager.Instance.IsUsing2DCounters()) {
        mugshotoption = mug2;
      }
      p2.LoadMugshot(null, Device, mugshotoption);
      p2.LoadChitImage(null, Device, mug2);
      return p2;
    }
    // Error in .xml maybe.
    string msg = string.Format("MakePiece: Error, MasterName {0} is not registered with Prototype Manager", masterName);
    MessageBox.Show(msg);
    return null;
  }

  /// <summary>
  /// All callers share the same instance per name. A null result from MakePieceWithoutModels is
  /// cached too, so later calls with that name return null without showing the message again.
  /// </summary>
  public static Piece GetPieceWithoutModel(string masterName) {
    Piece p;
    if (_pieceWithoutModelDictionary.TryGetValue(masterName, out p)) {
      return p;
    }
    p = MakePieceWithoutModels(masterName);
    _pieceWithoutModelDictionary.Add(masterName, p);
    return p;
  }

  public static void LoadModels(Piece piece) {
    string masterName = piece.MasterName;

    // Replaces any existing holder, so calling this again rebuilds the flavor models from scratch
    // instead of adding to them.
    piece.FlavorHolder = new CohFlavorHolder(piece);
    piece.FlavorHolder.ResetFlavorPieceList();

    // Load the pieces's 3d models if we need to.  Load any flavor pieces.
    LoadPrototypeModelsIfNecessary(Content, Device, masterName, @"Data\Units\");

    string baseModelName = piece.ModelName;
    // The two branches are complementary, so exactly one ModelLoadSubject report is made per call.
    if (OptionManager.Instance.IsUsing2DCounters()) {
      baseModelName = MakeChitModelName(masterName);
      SuperModel baseModel = ModelManager.AddModel(Content, @"", baseModelName);
      FlavorModel baseFlavorPiece = new FlavorModel(baseModel, Matrix.CreateTranslation(0.0f, 0f, 0f), piece);
      piece.FlavorHolder.AddFlavorPiece(baseFlavorPiece);
      ModelLoadSubject.Report(masterName);
    }
    if (!OptionManager.Instance.IsUsing2DCounters()){
      foreach (FlavorPieceDescription desc in piece.FlavorPieceDescriptionList) {
        string modelname = desc.ModelName;

        // In God Mode set poly detail for unit models.
        if (GodMode.MedRes3DModels) {
          modelname = Make3DMedResModelName(modelname);
        }
        else
          if (GodMode.LowRes3DModels) {
            modelname = Make3DLowResModelName(modelname);
          }
        var sm = ModelManager.AddModel(Content, @"", modelname);
        if (sm != null) {
          sm.NoShadow = desc.NoShadow;
          sm.ShadowSize = desc.ShadowSize;
          sm.RemoveWhenUnitDies = desc.RemoveWhenUnitDies;
          sm.ShadowOffset = desc.ShadowOffset;
          // Models start at the identity offset; PlaceFlavorPieces below sets their positions.
          FlavorModel flavorPiece = new FlavorModel(sm, Matrix.Identity, piece);
          piece.FlavorHolder.AddFlavorPiece(flavorPiece);
        }
      }
      ModelLoadSubject.Report(masterName);
    }
    piece.PlaceFlavorPieces();
    piece.FlavorHolder.SetFlavorParentsAndUniqueAnimators();
  }

  private static string MakeChitModelName(string masterName) {
    return string.Format(@"Units/{0}/{0}", "AntiAir_Gun_FlaK18");
  }

  private static string Make3DMedResModelName(string normal3DModelName) {
    // Swaps only the \3D\ folder segment; for example Units\3D\Tank becomes Units\3D_MedRes\Tank.
    // A name without that segment is returned unchanged.
    return normal3DModelName.Replace(@"\3D\", @"\3D_MedRes\");
  }
  private static string Make3DLowResModelName(string normal3DModelName) {
    return normal3DModelName.Replace(@"\3D\", @"\3D_LowRes\");
  }

  public static Piece CreateClassWithTypename(string typeName, out Type pieceType) {
    // Remove everything before the last dot character.
    var tokens = typeName.Split(new char[] {'.'});
    // Keeps only the text after the last dot, so "A.B.Tank" becomes "Tank". The match is then made
    // on the short type name, and the first matching type in _TypesOfPieces wins.
    typeName = tokens[tokens.Length - 1];
    foreach (Type type in _TypesOfPieces) {
      if (type.Name == typeName) {        // Found a match..
        pieceType = type;
        // Get a type constructor, with no arguments.
        ConstructorInfo constructor = type.GetConstructor(new Type[0]);
        // Create an instance, passing an empty array for paramters.
        Object k = constructor.Invoke(null);
        // Set the object here.
        ((Piece)k).InitializeStrategy();
        return (Piece)k;
      }
    }
    var msg = String.Format("CreateClassWithTypename: Error, class name {0} is not registered with Prototype Manager.", typeName);
    MessageBox.Show(msg, Resources.PiecePrototype_CreateClassWithTypename_Error_creating_piece_);
    // The out parameter is set to null on failure.
    pieceType = null;
    return null;
  }

  public static List<String> GetListOfPieceTypeNames() {
    // Type.ToString gives namespace-qualified names; CreateClassWithTypename strips that prefix
    // again.
    return _TypesOfPieces.Select(t => t.ToString()).ToList();
  }

  public static List<String> GetListOfMasterNames() {
    Dictionary<string, Piece>.KeyCollection pieceNames = _Prototypes.Keys;
    // Maps folder-name keys to each prototype's MasterName, in dictionary enumeration order.
    return pieceNames.Select(k => _Prototypes[k].MasterName).ToList();
  }

  ///<summary>
  /// Given a piece name, find the abbreviation as a string. Useful in the layout editor.
  ///</summary>
  public static String FindAbbr(String masterName) {
    Piece piece;
    if (_Prototypes.TryGetValue(masterName, out piece)) {
      return piece.Abbr;
    }
    return null;
  }

}
}
