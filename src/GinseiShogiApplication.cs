/*
 * Holds the game settings and the shared MLayer that the play screen reads. Awake creates the
 * layer and counts the quick-save names in a file under the persistent data path, which
 * updateKifuListName later rewrites.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The app object on "UI Root/Camera": the settings that the title, new-game, option and load screens set.
public class GinseiShogiApplication : MonoBehaviour
{
	public const int KIFU_SAVE_LIMIT = 100;
	public int MODE_AUTO_GAME = 1;
	public int MODE_CHECK_KIFU = 2;

	public MLayer m_Layer;
	public bool m_bAnim;
	public bool m_bShowBoardNum;
	public bool m_bShowLastMove;
	public bool m_bOute = true;
	public bool m_bTwoAlphabetKoma;
	public int m_nAutoTaisen;
	public int m_nKifuNo;
	public int m_nAutoMode;
	public int m_nKifuCount;
	public bool m_bKifuRead;
	public string m_readKifuName;
	public string m_lastKifuName;
	public int m_nGameKind;
	public int m_nHandi;
	public int m_nLevel;
	public int m_nFirstPlayer;

	void Awake()
	{
		m_Layer = new MLayer();
		// m_nKifuCount starts as the number of lines in the list file, or 0 when the file is
		// missing.
		if (File.Exists(KifuListPath()))
			m_nKifuCount = File.ReadAllLines(KifuListPath()).Length;
	}
	// the quick-save list: one kifu name a line
	private string KifuListPath()
	{
		return Application.persistentDataPath + "/kifulist.txt";
	}
	/// <summary>
	/// nCount is a 1-based slot. With a two-line file, nCount 4 pads two empty lines and writes
	/// m_lastKifuName as the fourth. An nCount of 0 or less throws.
	/// </summary>
	public void updateKifuListName(int nCount)
	{
		List<string> names = new List<string>();
		if (File.Exists(KifuListPath()))
			names.AddRange(File.ReadAllLines(KifuListPath()));
		while (names.Count < nCount)
			names.Add(string.Empty);
		names[nCount - 1] = m_lastKifuName;
		File.WriteAllLines(KifuListPath(), names);
	}
}
