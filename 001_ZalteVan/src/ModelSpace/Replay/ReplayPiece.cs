/*
 * Captures a piece's owner, map position, facing and a coarse unit category as a serializable
 * replay snapshot that compares by value. The Piece constructor derives the category from the
 * piece's gun and vehicle flags and its mover's terrain move type. Equality, hashing and both
 * operators all use the same four fields, so two snapshots match only when owner, coordinate, face
 * and category agree.
 */
namespace ZalteVan.ModelSpace.Replay
{
    using System;
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.ModelSpace.Players;

    [Serializable]
    public class ReplayPiece : IEquatable<ReplayPiece>
    {
        public enum UnitType
        {
            Infantry,
            Armor,
            Truck,
            Gun,
            Plane
        }

        public PlayerName Player;

        public MapCoord Coord;

        public int Face;

        public UnitType Type;

        public ReplayPiece(
            PlayerName player, MapCoord coord, UnitType type, int face)
        {
            Player = player;
            Coord = coord;
            Type = type;
            Face = face;
        }

        public ReplayPiece(Piece piece)
        {
            Player = piece.PlayerName;
            Coord = piece.MapPos;
            Face = piece.Face;
            // The branches run in order, so a gun is classed as Gun before any vehicle test. A
            // piece that matches no branch keeps the enum default, Infantry (value 0). Plane is
            // not assigned here.
            if (piece.IsGun)
            {
                Type = UnitType.Gun;
            }
            else if (piece.IsVehicle &&
                piece.Mover.GetTerrainMoveType() ==
                TerrainMoveType.TankTerrain)
            {
                Type = UnitType.Armor;
            }
            else if (piece.IsVehicle &&
                piece.Mover.GetTerrainMoveType() ==
                TerrainMoveType.WheelTerrain)
            {
                Type = UnitType.Truck;
            }
            else if (piece.IsVehicle &&
                piece.Mover.GetTerrainMoveType() ==
                TerrainMoveType.InfantryTerrain)
            {
                Type = UnitType.Infantry;
            }
        }

        public bool Equals(ReplayPiece other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Equals(other.Player, Player) &&
                other.Coord.Equals(Coord) &&
                other.Face == Face &&
                Equals(other.Type, Type);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type check means a subclass instance is never equal to a plain
            // ReplayPiece, even with identical fields.
            if (obj.GetType() != typeof(ReplayPiece))
                return false;
            return Equals((ReplayPiece)obj);
        }

        public override int GetHashCode()
        {
            // Each step multiplies by 397 before XOR-ing the next field, so swapped field values
            // usually give different hashes. Overflow wraps in the default unchecked context.
            int result = Player.GetHashCode();
            result = (result * 397) ^ Coord.GetHashCode();
            result = (result * 397) ^ Face;
            result = (result * 397) ^ Type.GetHashCode();
            return result;
        }

        public static bool operator ==(ReplayPiece left, ReplayPiece right)
        {
            // Static object.Equals treats two nulls as equal and one null as unequal. Otherwise it
            // reaches the Equals(object) override above.
            return Equals(left, right);
        }

        public static bool operator !=(ReplayPiece left, ReplayPiece right)
        {
            return !Equals(left, right);
        }
    }
}
