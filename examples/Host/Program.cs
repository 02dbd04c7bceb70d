// The host example: does Unity's part for the play screen. It builds the scene objects that GamePlayManager and
// KomaObject look up, runs frames, delivers taps and button presses typed on standard input, and prints the screen
// as text after each command. Commands: app FIELD VALUE | start | tap PATH | call METHOD [ARGS] | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// The host records screen state through these static fields, and Screen reads them. Build fills
/// app, view and camera. Command clears anims, and WatchAnims adds to it.
/// </summary>
public static class Host
{
	public static GinseiShogiApplication app;
	public static GamePlayManager view;
	public static GameObject camera;
	/// <summary>
	/// This list holds the animation objects seen active while the last command's frames ran. Each
	/// appears once, in the order first seen. Screen prints them on the anim line.
	/// </summary>
	public static List<string> anims = new List<string>();
	/// <summary>
	/// These are the camera children that Screen lists under "open" when active. Each name must
	/// exist under the camera, as Build makes them, or the Find in Screen throws.
	/// </summary>
	private static readonly string[] s_Panels = { "MenuPanel", "NewGamePanel", "OptionPanel", "SavePanel", "LoadPanel", "AfxDialogBox", "MenuBox", "GamePanel" };
	private static readonly string[] s_Anims = { "NaruAnim", "WangShouAnim", "WinAnim", "WinLoseAnim", "ResignAnim", "DrawAnim" };
	/// <summary>
	/// These two-letter names are indexed by the kind number in a koma texture name, which Piece
	/// takes modulo 80 first.
	/// </summary>
	private static readonly string[] s_Names = { " .", "FU", "KY", "KE", "GI", "KI", "KA", "HI", "OU", "TO", "NY", "NK", "NG", "", "UM", "RY" };

	public static void Main()
	{
		Console.OutputEncoding = new UTF8Encoding(false);
		Build();
		Console.WriteLine(Screen());
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			try
			{
				Command(line);
			}
			catch (Exception e)
			{
				// Reflection calls wrap the game's exception in a TargetInvocationException, so
				// the inner exception carries the useful message. This covers both call and
				// OnClick through SendMessage.
				Console.WriteLine("error: " + (e.InnerException ?? e).Message);
			}
			Console.WriteLine(Screen());
		}
	}

	/// <summary>
	/// Makes a named child of parent, with optional children named "0" up to children minus 1. The
	/// new object starts as a root and leaves the root list when its parent is set.
	/// </summary>
	private static GameObject Child(GameObject parent, string name, int children = 0)
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = parent.transform;
		for (int i = 0; i < children; i++)
			Child(obj, i.ToString());
		return obj;
	}
	private static GameObject Button(GameObject parent, string name)
	{
		GameObject obj = Child(parent, name);
		obj.AddComponent<BoxCollider>();
		return obj;
	}
	/// <summary>
	/// Makes an inactive template with no parent for the game's piece objects. Because it is
	/// inactive, its KomaObject does not run Awake, and neither GameObject.Find nor
	/// FindObjectsOfType reaches it.
	/// </summary>
	private static GameObject Prefab(int children)
	{
		GameObject koma = new GameObject("Koma");
		koma.SetActive(false);
		koma.AddComponent<UITexture>();
		koma.AddComponent<KomaObject>();
		for (int i = 0; i < children; i++)
			Child(koma, i.ToString()).AddComponent<UITexture>();
		return koma;
	}

	// The scene, built under an inactive root and then activated, so that every Awake finds what it looks up.
	public static GamePlayManager Build()
	{
		PlayerLoop.Reset();
		GameObject root = new GameObject("UI Root");
		root.SetActive(false);
		camera = Child(root, "Camera");
		app = camera.AddComponent<GinseiShogiApplication>();
		camera.AddComponent<SoundManager>();
		GameObject save = Child(camera, "SavePanel");
		GameObject items = Child(save, "Items", 8);
		foreach (Transform item in Enumerable.Range(0, 8).Select(items.transform.GetChild))
		{
			Child(item.gameObject, "Light").AddComponent<UITexture>();
			Child(item.gameObject, "Title").AddComponent<UILabel>();
			Child(item.gameObject, "Date").AddComponent<UILabel>();
		}
		GameObject box = Child(camera, "AfxDialogBox");
		box.AddComponent<UIPanel>();
		Child(box, "Back");
		Child(box, "Label").AddComponent<UILabel>();
		foreach (string name in new[] { "YES", "NO", "OK" })
			Button(box, name);
		GameObject menu = Child(camera, "MenuBox");
		Child(menu, "Back");
		for (int i = 1; i <= 7; i++)
			Button(menu, i.ToString());
		GameObject game = Child(camera, "GamePanel");
		view = game.AddComponent<GamePlayManager>();
		game.AddComponent<UIPanel>();
		GameObject header = Child(game, "Header");
		for (int i = 0; i < 7; i++)
			Button(header, i.ToString());
		GameObject zoom = Child(game, "ZoomView");
		zoom.AddComponent<UIPanel>();
		GameObject sub = Child(zoom, "SubBack");
		sub.AddComponent<TweenScale>();
		Child(sub, "Board");
		Child(sub, "BoardNum", 4);
		foreach (string name in new[] { "ThinkAnim", "KomaAnim", "NaruAnim", "WinAnim", "WangShouAnim" })
			Child(sub, name).AddComponent<UITexture>();
		Child(sub, "DownDai", 1);
		Child(sub, "UpDai", 1);
		Child(sub, "ResignAnim", 2);
		GameObject winLose = Child(sub, "WinLoseAnim", 3);
		for (int i = 0; i < 3; i++)
			winLose.transform.GetChild(i).gameObject.AddComponent<UITexture>();
		Child(sub, "DrawAnim", 4);
		Child(sub, "Header", 7);

		view.MenuPanel = Child(camera, "MenuPanel");
		view.NewGamePanel = Child(camera, "NewGamePanel");
		view.OptionPanel = Child(camera, "OptionPanel");
		view.LoadPanel = Child(camera, "LoadPanel");
		view.SavePanel = save;
		view.messageBox = box;
		view.menuBox = menu;
		view.headerBtns = header;
		view.saveBtns = new[] { Button(save, "SaveBtn"), Button(save, "DeleteBtn") };
		view.komaPrefabObj = Prefab(1);
		view.komaDownObj = Prefab(2);
		view.komaUpObj = Prefab(2);
		view.imgTrans = Resources.Load<Texture>("Images/trans");
		view.imgMoveMark = new[] { Resources.Load<Texture>("Images/lastmove"), Resources.Load<Texture>("Images/movable") };

		// Activation wakes behaviours depth-first in creation order. The camera's
		// GinseiShogiApplication and SoundManager come first, then the camera's children, so
		// m_Layer exists before GamePlayManager's Awake runs.
		root.SetActive(true);
		// These panels are hidden only after activation, so their behaviours have already run
		// Awake. MenuPanel and GamePanel stay shown.
		foreach (GameObject panel in new[] { save, view.NewGamePanel, view.OptionPanel, view.LoadPanel, box, menu })
			panel.SetActive(false);
		return view;
	}

	// One input line, then frames until idle.
	public static void Command(string line)
	{
		// A blank line leaves words empty, so words[0] throws and Main reports the error.
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		anims.Clear();
		switch (words[0])
		{
		case "app":
			// Sets a public app field, named exactly, from the remaining words joined by spaces
			// and converted with the invariant culture. For example, "app m_nLevel 3" stores 3,
			// and "app m_readKifuName my game" stores "my game". An unknown field name leaves
			// field null, and the call throws.
			FieldInfo field = typeof(GinseiShogiApplication).GetField(words[1]);
			field.SetValue(app, Convert.ChangeType(string.Join(" ", words.Skip(2)), field.FieldType, CultureInfo.InvariantCulture));
			break;
		case "start":
			foreach (GameObject panel in new[] { view.MenuPanel, view.NewGamePanel, view.LoadPanel })
				panel.SetActive(false);
			// GamePanel is still active after Build, so this has no effect and fires no OnEnable
			// unless the panel has been hidden since.
			view.gameObject.SetActive(true);
			break;
		case "tap":
			// PATH is relative to GamePanel, for example ZoomView/SubBack/Board/77 for square x 7,
			// y 7. OnClick goes to every behaviour on that object, and a path that does not
			// resolve throws.
			view.transform.Find(words[1]).gameObject.SendMessage("OnClick");
			break;
		case "call":
			string[] args = words.Skip(2).ToArray();
			// Takes the first public GamePlayManager method with that name and enough parameters
			// for the given arguments. Parameters past the given ones get their declared default.
			// A parameter with no default gets DBNull, which Invoke rejects.
			MethodInfo method = typeof(GamePlayManager).GetMethods().First(m => m.Name == words[1] && m.GetParameters().Length >= args.Length);
			// A GameObject argument is looked up first as a save slot, so "call M 3" gives Items/3
			// under SavePanel, and then as a camera child. GameObject.Find returns only active
			// objects, so a slot is found only while SavePanel is shown.
			object[] values = method.GetParameters().Select((p, i) => i >= args.Length ? p.DefaultValue
				: p.ParameterType == typeof(GameObject) ? (GameObject.Find("UI Root/Camera/SavePanel/Items/" + args[i]) ?? GameObject.Find("UI Root/Camera/" + args[i]))
				: Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
			method.Invoke(view, values);
			break;
		default:
			throw new ArgumentException("unknown command " + words[0]);
		}
		PlayerLoop.RunUntilIdle(WatchAnims);
	}
	/// <summary>
	/// Records each watched animation object that is active in the hierarchy. WinLoseAnim is tagged
	/// with its second child's texture name minus the first seven characters, so that child must
	/// carry a texture whose name is at least seven characters long.
	/// </summary>
	private static void WatchAnims()
	{
		foreach (string name in s_Anims)
		{
			GameObject anim = view.transform.Find("ZoomView/SubBack/" + name).gameObject;
			if (!anim.activeInHierarchy)
				continue;
			string seen = name == "WinLoseAnim" ? name + "(" + TextureName(anim.transform.GetChild(1).gameObject).Substring(7) + ")" : name;
			if (!anims.Contains(seen))
				anims.Add(seen);
		}
	}

	/// <summary>
	/// Returns the texture name shown on obj, or an empty string when it has none. obj must carry a
	/// UITexture.
	/// </summary>
	private static string TextureName(GameObject obj)
	{
		Texture texture = obj.GetComponent<UITexture>().mainTexture;
		return texture == null ? "" : texture.name;
	}
	// A piece from its koma texture ("Koma/2k15", UP pieces "Koma/2k81".."2k95", kings "2k8-"/"2k88-"): "vKA" for UP.
	private static string Piece(GameObject obj)
	{
		string name = TextureName(obj);
		if (!name.StartsWith("Koma/"))
			return "  .";
		// The kind is the number after the first lowercase k, since "Koma" has a capital K.
		// "Koma/2k15" gives 15 and " RY". "Koma/2k95" gives 95, so "v" plus s_Names[15], "vRY".
		// "Koma/2k88-" loses its dash and gives "vOU".
		int kind = int.Parse(name.Substring(name.IndexOf('k') + 1).TrimEnd('-'));
		return (kind > 80 ? "v" : " ") + s_Names[kind % 80];
	}
	// The square "xy" (x from the screen's left, y from the top): the piece, then '*' movable or '+' last move.
	public static string Cell(int x, int y)
	{
		GameObject square = view.transform.Find("ZoomView/SubBack/Board/" + x + y).gameObject;
		string mark = TextureName(square);
		// Each cell is four characters, a three-character piece plus one mark, so it lines up
		// under Screen's four-character column headers.
		return Piece(square.transform.GetChild(0).gameObject) + (mark == "Images/movable" ? "*" : mark == "Images/lastmove" ? "+" : " ");
	}
	/// <summary>
	/// Lists the pieces in slots 1 to 7 of DownDai or UpDai, where child 0 shows the piece and
	/// child 1 the count. For example, "Koma/2k87" with "Koma/komaNum_2" prints "HIx2", the count
	/// being the text after the 13-character prefix. A slot without a count texture prints only the
	/// name.
	/// </summary>
	public static string Hand(string dai)
	{
		StringBuilder text = new StringBuilder();
		for (int i = 1; i <= 7; i++)
		{
			GameObject koma = view.transform.Find("ZoomView/SubBack/" + dai + "/" + i).gameObject;
			string count = TextureName(koma.transform.GetChild(1).gameObject);
			if (TextureName(koma.transform.GetChild(0).gameObject).StartsWith("Koma/"))
				text.Append(Piece(koma.transform.GetChild(0).gameObject).Substring(1) + (count.StartsWith("Koma/komaNum_") ? "x" + int.Parse(count.Substring(13)) : "") + " ");
		}
		return text.ToString().TrimEnd();
	}
	/// <summary>
	/// Returns null while the dialog is hidden. Otherwise it gives the label text and the shown
	/// buttons among children 2 to 4, which are YES, NO and OK in Build's order, for example "text
	/// [YES NO]".
	/// </summary>
	public static string Message()
	{
		GameObject box = view.messageBox;
		if (!box.activeSelf)
			return null;
		string buttons = string.Join(" ", new[] { 2, 3, 4 }.Where(i => box.transform.GetChild(i).gameObject.activeSelf).Select(i => box.transform.GetChild(i).gameObject.name));
		return box.transform.GetChild(1).GetComponent<UILabel>().text + " [" + buttons + "]";
	}

	public static string Screen()
	{
		StringBuilder text = new StringBuilder();
		// ply shows the layer's current position over its kifu size, for example 3/10 while a
		// replay stands three moves in.
		text.AppendLine("mode: " + (view.isGamePlay() ? "play" : view.isGameReplay() ? "replay" : "-") + "  ply: " + app.m_Layer.SS_GetCurrentPos() + "/" + app.m_Layer.SS_GetKifuSize());
		text.AppendLine("   " + string.Concat(Enumerable.Range(1, 9).Select(x => " " + x + "  ")));
		for (int y = 1; y <= 9; y++)
			text.AppendLine(" " + y + " " + string.Concat(Enumerable.Range(1, 9).Select(x => Cell(x, y))));
		text.AppendLine("up hand: " + Hand("UpDai"));
		text.AppendLine("down hand: " + Hand("DownDai"));
		if (Message() != null)
			text.AppendLine("message: " + Message());
		List<string> open = s_Panels.Where(name => camera.transform.Find(name).gameObject.activeSelf).ToList();
		if (view.menuBox.activeSelf)
			open[open.IndexOf("MenuBox")] += "(" + string.Join(" ", Enumerable.Range(1, 7).Where(i => view.menuBox.transform.GetChild(i).gameObject.activeSelf)) + ")";
		if (view.SavePanel.activeSelf)
			open[open.IndexOf("SavePanel")] += "(" + string.Join(", ", Enumerable.Range(0, 8).Select(i => i + ":" + view.SavePanel.transform.Find("Items/" + i + "/Title").GetComponent<UILabel>().text)) + ")";
		text.AppendLine("open: " + string.Join(" ", open));
		if (view.gameObject.activeSelf)
			text.AppendLine("toolbar: " + string.Join(" ", Enumerable.Range(0, 7).Where(i => view.headerBtns.transform.GetChild(i).gameObject.activeSelf)));
		if (anims.Count > 0)
			text.AppendLine("anim: " + string.Join(" ", anims));
		return text.ToString();
	}
}
