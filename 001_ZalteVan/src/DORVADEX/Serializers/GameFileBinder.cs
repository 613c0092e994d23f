using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace ZalteVan.DORVADEX.Serializers
{
    /// <summary>
    /// Lets the binary formatter make only the types a game file holds: those of the game, its network
    /// library and XNA, and the plain framework values and generic collections around them. A save, map,
    /// scenario or recording file from someone else can name no other type.
    /// </summary>
    public sealed class GameFileBinder : SerializationBinder
    {
        private static readonly Assembly[] GameAssemblies =
            {
                typeof(GameFileBinder).Assembly,
                typeof(NetworkGame.LobbyAndForum.Guy).Assembly,
                typeof(Microsoft.Xna.Framework.Vector3).Assembly
            };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type != null && IsAllowed(type)) return type;
            throw new SerializationException("Unexpected type in game file: " + typeName);
        }

        private static bool IsAllowed(Type type)
        {
            while (type.IsArray) type = type.GetElementType();
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)) return true;
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition != typeof(Nullable<>) && definition.Namespace != "System.Collections.Generic" && !GameAssemblies.Contains(definition.Assembly))
                    return false;
                return type.GetGenericArguments().All(IsAllowed);
            }
            return GameAssemblies.Contains(type.Assembly);
        }
    }
}
