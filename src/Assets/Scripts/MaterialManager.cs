/*
 * Hands out one tinted copy of a material for each distinct source material and colour pair,
 * creating it on first request and returning the same instance afterwards, so same-coloured
 * renderers share materials.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MaterialManager
{
	private struct CacheEntry
	{
		public Material sourceMaterial;
		public Color32 color;
	}

	private static Dictionary<CacheEntry, Material> _materialCache = new Dictionary<CacheEntry, Material>();

	public static Material GetMaterialWithColour(Material sourceMaterial, Color32 color)
	{
		var entry = new CacheEntry { sourceMaterial = sourceMaterial, color = color };
		Material mat;
		if(!_materialCache.TryGetValue(entry, out mat))
		{
			mat = GameObject.Instantiate(sourceMaterial);
			mat.color = color;
			_materialCache.Add(entry, mat);
		}
		return mat;
	}
}
