/*
 * Builds a single row of NGUI labels from items. Each label is cloned from a prototype and placed
 * left to right by the running width. The whole row is then shifted horizontally against alignTo's
 * bounds. Render clears the old children, renders each item, then aligns. Awake empties items, so
 * they must be filled at runtime before Render.
 */
using UnityEngine;
using System.Collections.Generic;
using Garmerel;

public class Multilabel : MonoBehaviour
{
		#region  Variables
		[SerializeField] public GameObject alignTo;
		[SerializeField] public TextAlignment alignment;
		[SerializeField] public int margin;
		[SerializeField] public int depth;
		[SerializeField] public List<MultilabelItem> items;
		#endregion Variables

		#region Fields
		[SerializeField] private UILabel itemPrototype;
		/// <summary>
		/// The running x for the next label; Render resets it.
		/// </summary>
		private float totalSize = 0;
		#endregion Fields

		#region  Methods
		public void Render ()
		{
				// FIELDS
				totalSize = 0;

				//Workflow
				Clear ();
				foreach (MultilabelItem item in items) {
						RenderItem (item);
				}
				Align ();
		}

		private UILabel RenderItem (MultilabelItem item)
		{
				//InstantiateUI
				GameObject go = PrefabHelper.InstantiatePrefab (itemPrototype.gameObject, gameObject, true);
				UILabel lab = go.GetComponent<UILabel> ();
				lab.transform.localPosition = Vector3.zero;

				//Init
				lab.width = 0;
				lab.height = 0;
				lab.text = item.text;
				lab.color = item.color;
				lab.fontSize = item.size;
				// Keeps each item to one line, so the row stays horizontal.
				lab.maxLineCount = 1;
				string applicationSystemLanguage = Main.GetApplicationSystemLanguage();
				// For these language codes, the font is swapped for a resource font and the size
				// is reduced by 10.
				if (applicationSystemLanguage == "ko" || applicationSystemLanguage == "zh_s" || applicationSystemLanguage == "zh_tr" || applicationSystemLanguage == "jp")
				{
					lab.trueTypeFont = Resources.Load("Fonts/ARIALUNI") as Font;
					lab.fontSize = lab.fontSize - 10;
					lab.spacingY = 0;
				}
				if (item.outline) {
						lab.effectStyle = UILabel.Effect.Outline;
						lab.effectColor = item.outlineColor;
				}
				lab.pivot = UIWidget.Pivot.Left;
				lab.depth = depth;

				// X is the sum of the earlier widths; widths 40 and 60 put the third label at 100.
				go.transform.localPosition = new Vector3 (totalSize, 0, 0);
				totalSize += lab.width;

				return lab;
		}

		private void Clear ()
		{
				// Iterating in reverse keeps child indexes valid while children are detached.
				for (int i = transform.childCount - 1; i >= 0; i--) {
						Transform child = transform.GetChild (i);
						// Destroy is deferred to the end of the frame, so old children are detached
						// first to keep them out of the new row and its bounds.
						child.SetParent (null);
						Destroy (child.gameObject);
				}
		}

		private void Align ()
		{
				Bounds alignBounds = NGUIMath.CalculateRelativeWidgetBounds (alignTo.transform);
				Bounds selfBounds = NGUIMath.CalculateRelativeWidgetBounds (transform);

				float alignToWidth = alignBounds.size.x;
				float selfWidth = selfBounds.size.x;
				Vector3 pos = transform.localPosition;
				// alignTo 200 wide and this row 120 wide give Center 40 and Right 80; other
				// alignments leave x unchanged.
				switch (alignment) {
				case TextAlignment.Left:
						pos.x = 0;
						break;
				case TextAlignment.Center:
						pos.x = (alignToWidth / 2) - (selfWidth / 2);
						break;
				case TextAlignment.Right:
						pos.x = alignToWidth - selfWidth;
						break;
				}
				transform.localPosition = pos;
		}

		private UIFont LoadFont (string fontName)
		{
				var go = Resources.Load (fontName) as GameObject;
				var prefab_GO = go;
				return prefab_GO.GetComponent<UIFont> ();
		}
    internal void Awake()
    {
      // Replaces the serialized list, discarding any items set in the inspector.
      items = new List<MultilabelItem> ();
    }
		#endregion Methods
}

public class MultilabelItem
{
		public string text;
		public string font;
		public Color color;
		public bool outline;
		public Color outlineColor;
		public int size;
}
