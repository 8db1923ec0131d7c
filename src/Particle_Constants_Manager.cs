/*
 * Builds a table from event-file particle type to display constants. Start runs two coroutines:
 * one loads the particles asset bundle asynchronously, and LoadData waits for it, then reads a CSV
 * TextAsset one row per frame and sets bDataReady when done. The getters read that table. An
 * unknown type gets a null name, zero charge, the default colour or the default sprite. Icon
 * sprites are loaded from the bundle only when first requested.
 */
using System;

using System.Collections.Generic;

using System.Globalization;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Collections;

using AssetBundles;

/// <summary>
/// Constants from one CSV row; sprite stays null until GetSpriteByType first loads it from the
/// bundle by filename.
/// </summary>
[Serializable]
public class ParticleTypeConstants
{
	public string filename;
	public string PDGName;
	public string friendlyName;
	public Sprite sprite;
	public Color32 color;
	public float mass;
	public float charge;
}

public class ParticleConstantsManager : MonoBehaviour
{
	AssetBundle particlesBundle;

	[HideInInspector]
	public bool bDataReady = false;

	public TextAsset particleConstantsDataFile;
	Dictionary<string, ParticleTypeConstants> particleConstantsByType; // maps particle types to corresponding constants

	Color32 defaultColor;
	public Sprite defaultSprite;
	public Material defaultMaterial;
	public AudioClip defaultAudioClip;
	public float defaultVolume;

	public static ParticleConstantsManager instance { get; private set; } // yes, this is a singleton

	// Use this for initialization
	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		StartCoroutine(LoadParticlesBundle());
		StartCoroutine(LoadData());
	}

	private IEnumerator LoadData()
	{
		// If the bundle never loads, this loop never exits and bDataReady stays false.
		while (particlesBundle == null)
			yield return null;

		defaultColor = new Color32(255, 0, 255, 50);

		string[] delimiters = { "\r\n", "\n" }; // handle both previously-generated and Excel-generated CSV files
		string[] rows = particleConstantsDataFile.text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
		particleConstantsByType = new Dictionary<string, ParticleTypeConstants>();
		int rowCount = rows.Length;
		// Row 0 is the header row. The columns used are 1 PDG name, 2 event-file type, 3 friendly
		// name, 4 mass, 5 charge, and 7 to 9 RGB.
		for (int i = 1; i < rowCount; i++)
		{
			string[] columns = rows[i].Split(','); // separate CSV columns
			string PDGName = columns[1]; // our best guess for CLEO's id of the particle hypothesis
			string particleTypeAsFoundInEventFile = columns[2];
			if (0 == particleTypeAsFoundInEventFile.Length)
				particleTypeAsFoundInEventFile = PDGName;
			// When two rows share a key, the first row wins and later ones are skipped.
			if (!particleConstantsByType.ContainsKey(particleTypeAsFoundInEventFile))
			{
				string friendlyName = columns[3];
				if (friendlyName.Length == 0)
					friendlyName = PDGName;
				// Convert.ToSingle parses with a decimal point whatever the culture, and throws on
				// empty or malformed text.
				float mass = Convert.ToSingle(columns[4], CultureInfo.InvariantCulture);
				float charge = Convert.ToSingle(columns[5], CultureInfo.InvariantCulture);
				// An empty column 9 picks the translucent magenta default; otherwise each of
				// columns 7 to 9 must parse as 0 to 255, or Convert.ToByte throws.
				Color32 color = (columns[9].Length == 0)
					? defaultColor
					: new Color32(Convert.ToByte(columns[7]), Convert.ToByte(columns[8]), Convert.ToByte(columns[9]), 255);
				ParticleTypeConstants pc = new ParticleTypeConstants();
				// Asterisks become underscores, so a name "D*0" gives filename "D_0"; the three B
				// names below then drop their underscore, matched case-insensitively.
				string SpriteFilename = PDGName.Replace('*', '_');
				if (SpriteFilename.Equals("B_1+", StringComparison.OrdinalIgnoreCase))
					SpriteFilename = "B1+";
				if (SpriteFilename.Equals("B_1-", StringComparison.OrdinalIgnoreCase))
					SpriteFilename = "B1-";
				if (SpriteFilename.Equals("B_10", StringComparison.OrdinalIgnoreCase))
					SpriteFilename = "B10";
				pc.filename = SpriteFilename;
				pc.PDGName = PDGName;
				pc.friendlyName = friendlyName;
				pc.sprite = null; // defer loading this
				pc.color = color;
				pc.mass = mass;
				pc.charge = charge;
				particleConstantsByType.Add(particleTypeAsFoundInEventFile, pc);
			}
			// Yielding once per row spreads N data rows over N frames.
			yield return null; // defer loading the next row
		}
		bDataReady = true;
	}

	/// <summary>
	/// The dictionary exists only after LoadData has started parsing, so callers should wait for
	/// bDataReady; an unknown type returns null.
	/// </summary>
	private ParticleTypeConstants RetrieveData(string particleType)
	{
		if (particleConstantsByType.TryGetValue(particleType, out ParticleTypeConstants pc))
			return pc;
		return null;
	}

	public string GetFriendlyNameByType(string particleType)
	{
		ParticleTypeConstants retVal = RetrieveData(particleType);
		return (retVal != null) ? retVal.friendlyName : null;
	}

	public float GetChargeByType(string particleType)
	{
		ParticleTypeConstants retVal = RetrieveData(particleType);
		return (retVal != null) ? retVal.charge : 0;
	}

	public Color32 GetColorByType(string particleType)
	{
		ParticleTypeConstants retVal = RetrieveData(particleType);
		return (retVal != null) ? retVal.color : defaultColor;
	}

	public Sprite GetSpriteByType(string particleType)
	{
		ParticleTypeConstants retVal = RetrieveData(particleType);
		if ((retVal != null) && (particlesBundle != null))
		{
			// The loaded sprite is cached on the shared entry, so later calls skip the bundle; a
			// failed load leaves it null, and the load is tried again on the next call.
			if (retVal.sprite == null)
				retVal.sprite = particlesBundle.LoadAsset(retVal.filename, typeof(Sprite)) as Sprite;
			if (retVal.sprite != null)
				return retVal.sprite;
		}
		return defaultSprite; // default to set of raw icons
	}

	public Texture2D GetTextureByType(string particleType)
	{
		return GetSpriteByType(particleType).texture;
	}

	public Material GetMaterialByType(string particleType)
	{
		return defaultMaterial;
	}

	private IEnumerator LoadParticlesBundle()
	{
		string path = Application.streamingAssetsPath + "/AssetBundles/" + AssetBundles.Utility.GetPlatformName() + "/particles";
		var bundleRequest = AssetBundle.LoadFromFileAsync(path);
		yield return bundleRequest;
		particlesBundle = bundleRequest.assetBundle;
	}

	public void OnDisable()
	{
		// Unload(true) also destroys the assets loaded from the bundle, including sprites cached
		// on entries.
		if (particlesBundle != null)
			particlesBundle.Unload(true);
	}
}
