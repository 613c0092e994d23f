// Stand-in for the LTrees library (XNA 3.1) written for this project: a tree profile gives a tree that draws nothing.
using Microsoft.Xna.Framework;

namespace LTreesLibrary.Trees
{
	public class TreeProfile
	{
		internal TreeProfile() { }
		public SimpleTree GenerateSimpleTree() => new SimpleTree();
	}

	public class SimpleTree
	{
		internal SimpleTree() { }
		public void DrawTrunk(Matrix world, Matrix view, Matrix projection) { }
		public void DrawLeaves(Matrix world, Matrix view, Matrix projection) { }
	}
}
