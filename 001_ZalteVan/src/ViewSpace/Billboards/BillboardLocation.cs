/*
 * Holds where a billboard sits in the world: position, facing normal, size and its link to a map
 * view. The red and green tints start at 1.0.
 */
using Microsoft.Xna.Framework;
using System;
using ZalteVan.Controllers;

namespace ZalteVan.ViewSpace.Billboards
{
	[Serializable]
  public class BillboardLocation
  {
    public  MapViewAssociation MapViewAssociation;
    public Vector3 Position;
    public Vector3 Normal;
    public Vector2 Size;
    public float RedTint;
    public float GreenTint;

    public BillboardLocation(Vector3 position, Vector3 normal, Vector2 size, MapViewAssociation mapViewAssociation)
    {
      Position = position;
      Normal = normal;
      Size = size;
			MapViewAssociation = mapViewAssociation;
      RedTint = 1.0f;
      GreenTint = 1.0f;
    }
  }
}
