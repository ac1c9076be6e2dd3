/*
 * Each Update logs, builds throwaway lists holding QuadTreeNode objects of VegetationCell and
 * BillboardCell, then builds a quad tree of each type and inserts a default cell, logging after
 * each stage. Nothing outlives the call.
 */
using System.Collections.Generic;
using AwesomeTechnologies;
using AwesomeTechnologies.Billboards;
using AwesomeTechnologies.Utility.Quadtree;
using UnityEngine;

public class GenericWorkarounds : MonoBehaviour
{
	public void Update()
	{
		Debug.Log("Attempting list adds");
		List<QuadTreeNode<VegetationCell>> list = new List<QuadTreeNode<VegetationCell>>();
		list.Add(new QuadTreeNode<VegetationCell>(Rect.zero));
		List<QuadTreeNode<BillboardCell>> list2 = new List<QuadTreeNode<BillboardCell>>();
		list2.Add(new QuadTreeNode<BillboardCell>(Rect.zero));
		Debug.Log("List adds complete. QT next");
		QuadTree<VegetationCell> quadTree = new QuadTree<VegetationCell>(new Rect(1f, 1f, 1f, 1f));
		VegetationCell item = new VegetationCell();
		quadTree.Insert(item);
		QuadTree<BillboardCell> quadTree2 = new QuadTree<BillboardCell>(new Rect(1f, 1f, 1f, 1f));
		BillboardCell item2 = new BillboardCell();
		quadTree2.Insert(item2);
		Debug.Log("QT complete");
	}
}
