using Boo.Lang.Compiler.Ast;

namespace BooUpdater
{
	public static partial class BooExtensions
	{
		/// <summary>
		/// The nearest strict ancestor of type T, or null when there is none.
		/// </summary>
		public static T FindParent<T> (this Node node) where T : Node
		{
			return node.ParentNode == null ? null : node.ParentNode.GetAncestorOrSelf<T> ();
		}
		
		public static T GetAncestorOrSelf<T> (this Node node) where T : Node
		{
			while (node != null && !(node is T))
				node = node.ParentNode;
			return (T)node;
		}
	}
}
