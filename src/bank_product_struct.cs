/*
 * Holds one bank offer's store ids and crystal amounts, and can attach the Google SKU info whose
 * id matches.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class bank_product_struct
{
	public string apple_product_id;

	public string google_product_id;

	public int base_crystal_value;

	public int bonus_crystal_value;

	public int bouns_research_value;

	public int bank_id;

	public bool is_avaible = true;

	GoogleSkuInfo _google_sku_info;
	public GoogleSkuInfo google_sku_info
	{
		get
		{ 
			return _google_sku_info;
		} 
	}

	public void load_from(GoogleSkuInfo product)
	{
		// Throws ArgumentException unless the SKU's productId equals google_product_id, so
		// mismatched info is never stored.
		if (this.google_product_id != product.productId)
		{
			throw new System.ArgumentException("Google product id don't match product id! Check id before calling load_from()");
		}

		_google_sku_info = product;
	}

	public string product_id
	{
		get
		{ 
			return google_product_id;
		} 
	}
}
