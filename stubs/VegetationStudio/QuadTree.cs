// Stand-in for the Vegetation Studio library (AwesomeTechnologies.Utility.Quadtree): QuadTree and QuadTreeNode. Plain: a tree covering a rectangle that keeps the items inserted. Only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeTechnologies.Utility.Quadtree
{
	public class QuadTree<T>
	{
		private readonly QuadTreeNode<T> root;

		public QuadTree(Rect rectangle)
		{
			root = new QuadTreeNode<T>(rectangle);
		}

		public void Insert(T item)
		{
			root.Add(item);
		}
	}

	public class QuadTreeNode<T>
	{
		private readonly Rect bounds;
		private readonly List<T> contents = new List<T>();

		public QuadTreeNode(Rect bounds)
		{
			this.bounds = bounds;
		}

		internal void Add(T item)
		{
			contents.Add(item);
		}
	}
}
