/*
 * Runs the shogi game screen. It builds the 81 board cells and the two 7-slot piece stands, copies
 * the position from app.m_Layer into m_nBoard, m_nUpDai and m_nDownDai, and redraws them. It turns
 * taps and dialog answers into moves for the layer and drives the computer's turn. The computer's
 * turn runs StartThink, then OnMoveFind stores findMove and m_nResult, then FixedUpdate calls
 * ProcComMove, and animation coroutines sit in between. Dialogs share state through m_nMsgKind:
 * SetMsg records the kind and KeyPressMsg_OK, KeyPressMsg_YES and KeyPressMsg_NO act on it. Replay
 * stepping and saving, loading and deleting kifu files go through the same layer object.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class GamePlayManager : MonoBehaviour
{
	/// <summary>
	/// Set to the latest instance in Awake, so other components can reach the game screen through
	/// the class without holding a reference.
	/// </summary>
	public static GamePlayManager Instance;

	public GameObject MenuPanel;
	public GameObject NewGamePanel;
	public GameObject OptionPanel;
	public GameObject SavePanel;
	/// <summary>
	/// Rows of the save panel, found by path in Awake. Each row's child 0 is the selection
	/// highlight, child 1 the title label and child 2 the date label, and the rows are addressed by
	/// child index equal to the slot number.
	/// </summary>
	private GameObject saveItems;
	public GameObject LoadPanel;
	public GameObject messageBox;
	public GameObject menuBox;
	public GameObject komaPrefabObj;
	public GameObject komaDownObj;
	public GameObject komaUpObj;
	public GameObject lastMoveMark;
	public GameObject headerBtns;
	public GameObject[] saveBtns;

	/// <summary>
	/// The 9x9 board cells created in MakeKoma, indexed [row-1, column-1]. The cell named "35"
	/// (column 3, row 5) is komas[4, 2].
	/// </summary>
	private GameObject[,] komas;
	private GameObject[] downKomas;
	private GameObject[] upKomas;
	public Texture imgTrans;
	
	private GameObject boardObj;
	private GameObject downDaiObj;
	private GameObject upDaiObj;
	private GameObject boardNumObj;
	private GameObject thinkObj;
	private GameObject komaAniObj;
	private GameObject naruAniObj;
	private GameObject winAniObj;
	private GameObject wangshouAniObj;
	private GameObject resignAniObj;
	private GameObject winloseAniObj;
	private GameObject drawAniObj;

	public GinseiShogiApplication app;

	/// <summary>
	/// Piece textures indexed [side, kind]. Side 0 is for codes without the 0x80 bit and side 1 for
	/// codes with it, and the kind is the low four bits. LoadImg_Koma fills slots 0 to 15 of each
	/// side.
	/// </summary>
	private Texture[,] imgKoma = new Texture[2, 30];
	private Texture[] imgpKomaNum;
	public Texture[] imgMoveMark;
	
	public KomaObject m_SelectedKoma;
	public bool m_bAnimationEnable = true;
	/// <summary>
	/// The move last delivered by OnMoveFind. FixedUpdate plays it, together with m_nResult, once
	/// the thinking animation has ended.
	/// </summary>
	private MOVE findMove = new MOVE();
	
	public string m_KifuFileName;	
	
	private float scaleX, scaleY;
	private int viewY;

	private int SC_WIDTH, SC_HEIGHT;
	private int SCREEN_WIDTH, SCREEN_HEIGHT;
	private int SC_BASE;
	
	public MOVE m_moveKomaAnimation = new MOVE();
	public byte m_nGS;
	public byte m_nPreGS;
	public int swFrame;
	public bool m_fKomaAnimation;
	public bool m_fNaru;
	public int m_kindAppend;		// for append move
	public int m_nKomaAnimCount = 4;
	public int m_nKomaAnimIndx;
	public int m_nKomaAnimStartX;
	public int m_nKomaAnimStartY;
	public int m_nKomaAnimEndX;
	public int m_nKomaAnimEndY;
	public int m_nStartX;
	public int m_nStartY;
	public int m_nEndX;
	public int m_nEndY;
	public int m_nAnimKoma;
	public CGPoint m_ptAppendStart = new CGPoint();		// for append
	public CGPoint m_ptAppendEnd = new CGPoint();		// for append
	
	/// <summary>
	/// Return code from SS_GetMove for findMove, later handed to ProcComMove (directly or through
	/// NaruAnimation) as nRetCode.
	/// </summary>
	public int m_nResult;
	public const int RESULT_NONE	=	-1;
	public const int RESULT_RESIGN	=	0;
	public const int RESULT_WIN		=	1;
	public const int RESULT_LOSE	=	2;
	public const int RESULT_DRAW	=	3;
	public int m_nResultCount;
	public static int[] m_nAlpha = new int[4];
	public static int[] m_nX1 = new int[4];
	public static int[] m_nY1 = new int[4];
	public static int[] m_nX2 = new int[4];
	public static int[] m_nY2 = new int[4];
	public static int m_nResultType = -1;
	public static int m_nFrame = 0;
	private byte m_nMenuSel;
	private byte m_nGameMenu;
    private const byte MENU_PLAY = 2;
    private const byte MENU_REPLAY1 = 4;
    private const byte MENU_REPLAY2 = 5;
    private const byte MENU_EDIT1 = 6;
    private const byte MENU_EDIT2 = 7;
	
	/// <summary>
	/// 0 while a two-choice dialog (MSG_NARU, MSG_TEBAN) is shown, 1 for the others; SetMsg sets
	/// it.
	/// </summary>
	public static byte m_nMsgSel = 0;
	/// <summary>
	/// Kind of the dialog currently open. The three KeyPressMsg handlers switch on it, so it must
	/// be set before the dialog's buttons can be pressed. The result animations overwrite it with
	/// MSG_YOULOSE so that KeyPressMsg_OK ends the game.
	/// </summary>
	public static byte m_nMsgKind = 0;

	/// <summary>
	/// Entry n-1 holds the text for the MSG_ constant with value n; for example, MSG_OTE (15) is
	/// entry 14. SetMsg shows text from string literals in its own switch rather than from this
	/// table.
	/// </summary>
	public static string[] sMsg = new string[] {
		"アプリケーションを終了しますか？",
		"タイトル画面へ戻りますか？",
		"棋譜を保存しますか？",
		"投了しますか？",
		"新規に対局しますか？",
		"成りますか？",
		"駒を全て駒箱に入れます。よろしいですか？",
		"棋譜データを削除します。実行しますか？",
		"すでに棋譜データが保存されています。上書きしますか？",
		"先手・後手のどちらで対局を再開しますか？",
		"棋譜の保存を完了しました。",
		"棋譜の読込が完了しました。",
		"あなたの負けです。",
		"あなたの勝ちです。",
		"王手です。",
		"千日手です。引き分けです。",
		"連続王手の千日手です。あなたの負けです。",
		"連続王手の千日手です。あなたの勝ちです。",
		"打ち歩詰みです。あなたの負けです。",
		"王手です。再度編集してください。",
		"二歩です。再度編集してください。",
		"不正局面です。再度編集してください。",
		"300手を指したので、これ以上対局出来ません。",
		"あなたは投了しました。",
		"棋譜の読込が失敗しました。"
	};

	/// <summary>
	/// Dialog kinds passed to SetMsg and read back by the KeyPressMsg handlers. MSG_INIT_FAIL and
	/// MSG_KIFUSAVE lie beyond the end of sMsg.
	/// </summary>
	public const byte MSG_TERMINATE = 1;
	public const byte MSG_TITLE = 2;
	public const byte MSG_SAVE = 3;
	public const byte MSG_TORYO = 4;
	public const byte MSG_NEW = 5;
	public const byte MSG_NARU = 6;		
	public const byte MSG_BAKO = 7;		
	public const byte MSG_DEL_CONFIRM = 8;
	public const byte MSG_SAVE_CONFIRM = 9;
	public const byte MSG_TEBAN = 10;	// 先手・後手のどちらで再開するかを指定する
	public const byte MSG_SAVEEND = 11;
	public const byte MSG_READEND = 12;
	public const byte MSG_YOULOSE = 13; // あなたの負けです
	public const byte MSG_YOUWIN = 14;  // あなたの勝ちです
	public const byte MSG_OTE = 15;		// 王手です
	public const byte MSG_SENNITITE = 16;	// 千日手です。引き分けです。	
	public const byte MSG_CONTINUEOTE_LOSE = 17; // 連続王手
	public const byte MSG_CONTINUEOTE_WIN = 18; // 連続王手
	public const byte MSG_UTIFUTUMI = 19; // 打ち歩詰み
	public const byte MSG_BEE_OTE = 20;		// 王手です
	public const byte MSG_BEE_NIHU = 21;	// 二歩です	
	public const byte MSG_BEE_BOARD = 22;	// 不正局面です	
	public const byte MSG_FULL_KIFU = 23;
	public const byte MSG_TORYO_LOSE = 24;
	public const byte MSG_READ_FAIL = 25;
	public const byte MSG_INIT_FAIL = 26;
	public const byte MSG_KIFUSAVE=27;
	/// <summary>
	/// Step codes for OnController; OnFirst, OnPrev, OnNext and OnLast pass four of them.
	/// </summary>
	private const byte STEP_FIRST = 0;
	private const byte STEP_ONEBACK = 1;
	private const byte STEP_TENBACK = 2;
	private const byte STEP_ONEFORWARD = 3;
	private const byte STEP_TENFORWARD = 4;
	private const byte STEP_LAST = 5;
	/// <summary>
	/// Board copy indexed by MakePos(x, y) = x + 16*y, with x and y from 1 to 9, refreshed from the
	/// layer by SS_GetBoard. A square holds 0 when empty. Otherwise it holds a piece code whose low
	/// four bits are the kind and whose 0x80 bit selects the side.
	/// </summary>
	public short[] m_nBoard = new short[256];
	/// <summary>
	/// Counts of pieces in hand, indexed by kind; Draw_Dai reads indexes 1 to 7. m_nUpDai is drawn
	/// on the upper stand and m_nDownDai on the lower stand.
	/// </summary>
	public byte[] m_nUpDai = new byte[8];
	public byte[] m_nDownDai = new byte[8];
	public byte[] m_nBako = new byte[8];
	private byte m_nMovablePosNum;
	/// <summary>
	/// Target squares in MakePos encoding, with the count in m_nMovablePosNum. The count is reset
	/// by each search, by CancelPickKoma and by InitPlay, so stale entries past it are ignored.
	/// </summary>
	private short[] m_byMovablePos = new short[80];
	private byte m_nEditBakoSel;
	public byte m_nCurX;
	public byte m_nCurY;
	private byte m_nLastCurX;
	private byte m_nLastCurY;
	/// <summary>
	/// Piece code the player has picked up, 0 when none. m_nPickPosX and m_nPickPosY give its
	/// square, which Draw_LastMove highlights while a piece is held.
	/// </summary>
	public int m_nPickKoma;
	public int m_nPickPosX;
	public int m_nPickPosY;
	private int DAI_KOMA_WIDTH = 80;
	private int RES_KOMA_WIDTH = 66;
	private int RES_KOMA_HEIGHT = 72;
	private int ONEBOX_WIDTH = 66;
	private int ONEBOX_HEIGHT = 72;
	private int TOOLBAR_TOP = 86;
	private int TOOLBAR_HEIGHT = 86;
	private int BOARD_LEFT = 24;
	private int BOARD_TOP = 200;
	private int UP_DAI_LEFT = 47;
	private int UP_DAI_TOP = 95;
	private int DOWN_DAI_LEFT = 47;
	private int DOWN_DAI_TOP = 879;
	private int KOMA_H = 26;
	private int BAKO_W = 34;
	private int BAKO_H = 252;
	/// <summary>
	/// Init_Game sizes the date and time arrays with MAX_KIFUS. RefreshKifuList scans save slots 0
	/// to PAGE_KIFUS-1.
	/// </summary>
	private int MAX_KIFUS = 10;
	private int PAGE_KIFUS = 8;
	private int[] m_nKifuDate;
	private int[] m_nKifuTime;
	private int m_nKifuKind;
	private const int TOOLBAR_UPDATE = 0;
	private const int TOOLBAR_DISABLE = 1;
	private const int TOOLBAR_ENABLE = 2;
	private const int TOOLBAR_UPDATE_FOCUS = 3;
	private int m_nAutoTaisen;
	private int m_nAutoTaisenCall;
	private int m_nUpWinCount;
	private int m_nDownWinCount;
	private int m_nDrawCount;
	private int m_nSeniti;
	private int m_nKifuNo;
	// color
	public int COL_BLACK;
	public int COL_WHITE = 0xffffff;
	public int COL_RED = 0xff0000;
	public int COL_KIFUSEL = 0xF6FF00;
	public int COL_SCROLL1 = 0x1456A8;
	public int COL_SCROLL2 = 0x928892;
	public int COL_LASTMOVE = 0x783C00;
	public int COL_MOVEABLE = 0xFAFA78;
	public int COL_BAKOSEL = 0xFFFC00;
	public int COL_MENU = 0x526A2F;
	public int COL_MSG = 0x6D7E3A;
	public int COL_MSGLINE = 0x98C5E6;
	public int COL_MENUSEL = 0xFDFF78;
	public int COL_DAI1 = 0xFAC786;
	public int COL_DAI2 = 0xC48534;
	public int COL_DAI3 = 0x793C00;
	public int COL_BOARD1 = 0xFEDFB1;
	public int COL_BOARD2 = 0xDBA657;
	public int COL_BOARD3 = 0x744601;

	public int TIMER_VALUE = 70;

	/// <summary>
	/// Screen states kept in m_nGS by SetStatus. getImgStatus groups them, so play, replay and edit
	/// share one image group.
	/// </summary>
	public const byte GS_LOGO		=	1;
	public const byte GS_TITLE		=	2;
	public const byte GS_SETTING	=	3;
	public const byte GS_OPTION		=	4;
	public const byte GS_HELP		=	5;
	public const byte GS_KIFU_READ	=	6;
	public const byte GS_KIFU_SAVE	=	7;
	public const byte GS_PLAY		=	8;
	public const byte GS_REPLAY		=	9;
	public const byte GS_EDIT		=	10;
	public const int PKUP = 14;
	public const int PKDOWN = 15;
	public const int PKLEFT = 16;
	public const int PKRIGHT = 17;
	public const int PKOK = 18;
	public const int PK0 = 0;
	public const int PK1 = 1;
	public const int PK2 = 2;
	public const int PK3 = 3;
	public const int PK4 = 4;
	public const int PK5 = 5;
	public const int PK6 = 6;
	public const int PK7 = 7;
	public const int PK8 = 8;
	public const int PK9 = 9;
	public const int PKPOUND = 10;
	public const int PKSTAR = 11;
	public const int PKSOFT1 = 12;
	public const int PKSOFT2 = 13;
	public const int ANCHOR_VCENTER = 1;
	public const int ANCHOR_HCENTER = 2;
	#region Animation Objects
	/// <summary>
	/// Local Y positions of board rows 1 to 9, top to bottom and about 130 units apart, used by
	/// MakeKoma to place each row of cells.
	/// </summary>
	private float[] komaYPos = new float[9]{ 404.7f, 274.7f, 143.9f, 14.3f, -116f, -245f, -375.4f, -505.1f, -635.5f };
	#endregion

	/// <summary>
	/// Caches the scene objects by path and preloads every effect frame before the cells are built,
	/// because the animation coroutines index these arrays directly.
	/// </summary>
	void Awake()
	{
		Instance = this;
		app = GameObject.Find("UI Root/Camera").GetComponent<GinseiShogiApplication>();
		saveItems = GameObject.Find("UI Root/Camera/SavePanel/Items");
		boardObj = transform.Find("ZoomView/SubBack/Board").gameObject;
		boardNumObj = transform.Find("ZoomView/SubBack/BoardNum").gameObject;
		thinkObj = transform.Find("ZoomView/SubBack/ThinkAnim").gameObject;
		komaAniObj = transform.Find("ZoomView/SubBack/KomaAnim").gameObject;
		naruAniObj = transform.Find("ZoomView/SubBack/NaruAnim").gameObject;
		winAniObj = transform.Find("ZoomView/SubBack/WinAnim").gameObject;
		wangshouAniObj = transform.Find("ZoomView/SubBack/WangShouAnim").gameObject;
		downDaiObj = transform.Find("ZoomView/SubBack/DownDai").gameObject;
		upDaiObj = transform.Find("ZoomView/SubBack/UpDai").gameObject;
		resignAniObj = transform.Find("ZoomView/SubBack/ResignAnim").gameObject;
		winloseAniObj = transform.Find("ZoomView/SubBack/WinLoseAnim").gameObject;
		drawAniObj = transform.Find("ZoomView/SubBack/DrawAnim").gameObject;
		// Records the unzoomed position and clip offset of the zoom panel. FocusStoneZoomIn shifts
		// away from this baseline and FocusStoneZoomOut returns to it.
		BoardPanelPosition = transform.Find("ZoomView").gameObject.transform.localPosition;
		BoardPanelOffset = transform.Find("ZoomView").gameObject.GetComponent<UIPanel>().clipOffset;

		// Frame counts are 20 for the move effect, 9 per side for promotion, 13 per side for check
		// and 32 per side for win or loss. The coroutines loop over exactly these counts.
		effect_1_Tex = new Texture[20];
		for (int i = 0; i < 20; i++)
		{
			effect_1_Tex[i] = Resources.Load<Texture>("Animation/effect_1/effect_1_" + i.ToString());
		}
		effect_2_a_Tex = new Texture[9];
		effect_2_b_Tex = new Texture[9];
		for (int i = 0; i < 9; i++)
		{
			effect_2_a_Tex[i] = Resources.Load<Texture>("Animation/effect_2/effect_2_a_" + i.ToString());
			effect_2_b_Tex[i] = Resources.Load<Texture>("Animation/effect_2/effect_2_b_" + i.ToString());
		}
		effect_3_a_Tex = new Texture[13];
		effect_3_b_Tex = new Texture[13];
		for (int i = 0; i < 13; i++)
		{
			effect_3_a_Tex[i] = Resources.Load<Texture>("Animation/effect_3/effect_3_a_" + i.ToString());
			effect_3_b_Tex[i] = Resources.Load<Texture>("Animation/effect_3/effect_3_b_" + i.ToString());
		}
		effect_4_a_Tex = new Texture[32];
		effect_4_b_Tex = new Texture[32];
		for (int i = 0; i < 32; i++)
		{
			effect_4_a_Tex[i] = Resources.Load<Texture>("Animation/effect_4/effect_4_a_" + i.ToString());
			effect_4_b_Tex[i] = Resources.Load<Texture>("Animation/effect_4/effect_4_b_" + i.ToString());
		}

		LoadImg_Koma();
		LoadImg_KomaNum();
		MakeKoma();
		m_bAnimationEnable = true;
		transform.GetComponent<UIPanel>().alpha = 1;
		// Deactivating at the end of Awake means the setup in OnEnable (Initialize and the
		// toolbar) runs when the panel is next switched on.
		gameObject.SetActive(false);
	}
	void Start()
	{
	}
	/// <summary>
	/// Hides every effect object and clears blockTouch and bWangShouAni. Unity stops coroutines
	/// when the object is deactivated, so a flag set by an interrupted animation could otherwise
	/// stay set into the next session.
	/// </summary>
	private void InitAnimObj()
	{
		thinkObj.SetActive(false);
		komaAniObj.GetComponent<UITexture>().mainTexture = imgTrans;
		naruAniObj.SetActive(false);
		winAniObj.SetActive(false);
		wangshouAniObj.SetActive(false);
		resignAniObj.SetActive(false);
		winloseAniObj.SetActive(false);
		drawAniObj.SetActive(false);
		blockTouch = false;
		bWangShouAni = false;
	}
	/// <summary>
	/// Runs on each activation of the panel. It clears the last-move square, resets the effects,
	/// starts or loads a game according to the app's mode, and then shows the toolbar for the
	/// resulting state.
	/// </summary>
	void OnEnable()
	{
		Debug.Log("Initialize");
		m_nLastCurX = 0;
		m_nLastCurY = 0;
		InitAnimObj();
		Initialize();
		RefreshToolbarBtn();
	}
	/// <summary>
	/// Polls for the computer's answer. Once m_Layer.m_fIsThinking is true and ThinkingAnimation
	/// has hidden thinkObj, the flag is cleared so the stored move is handled exactly once.
	/// </summary>
	void FixedUpdate()
	{
		if (app.m_Layer.m_fIsThinking && !thinkObj.activeSelf)
		{
			app.m_Layer.m_fIsThinking = false;
			// A value of 8 is what KeyPressMsg_YES puts in nNaru for a promoting move. With
			// animations on, NaruAnimation plays first and then calls ProcComMove itself.
			if (findMove.nNaru == 8)
			{
				if (app.m_bAnim)
					StartCoroutine(NaruAnimation(false, findMove));
				else
					ProcComMove(ref findMove, m_nResult);
			}
			else
				ProcComMove(ref findMove, m_nResult);
		}
	}
	/// <summary>
	/// Fixes the view size at 640x874, so SC_BASE becomes 874 - 874 = 0.
	/// </summary>
	public void VfShogiView_Create()
	{
		SCREEN_WIDTH = 640;
		SCREEN_HEIGHT = 874;
		SC_WIDTH = 640;
		SC_HEIGHT = 874;
		SC_BASE = SCREEN_HEIGHT - SC_HEIGHT;
	}
	/// <summary>
	/// Chooses how the session starts: an automatic game saves the current record and starts a new
	/// one, check-kifu mode only loads a record and reports the result, and normal mode loads a
	/// requested record or starts a new game.
	/// </summary>
	private void Initialize()
	{
		VfShogiView_Create();
		Init_Game();
		m_nAutoTaisen = app.m_nAutoTaisen;
		m_nKifuNo = app.m_nKifuNo;
		if (app.m_nAutoMode == app.MODE_AUTO_GAME)
		{
			// With m_nKifuCount at 4, the record is saved as "autokifu5.dat". The count then
			// becomes 5 and is passed to updateKifuListName.
			setAutoSavedKifuFileName();
			ProcKifuSave();
			app.m_nKifuCount++;
			app.updateKifuListName(app.m_nKifuCount);
			SetStatus(GS_PLAY);
			NewGame();
		}
		else if (app.m_nAutoMode == app.MODE_CHECK_KIFU)
		{
			if (test_LoadTestKifu())
				SetMsg(MSG_READEND, true);
			else
				SetMsg(MSG_READ_FAIL, true);
		}
		else
		{
			// Normal play ignores the kifu number taken from the app a few lines above.
			m_nKifuNo = 0;
			if (app.m_bKifuRead)
				OnLoad();
			else
			{
				SetStatus(GS_PLAY);
				NewGame();
			}
		}
	}
	/// <summary>
	/// Reads the requested record. Kind 0 resumes it as a game through OnReplay. Otherwise the
	/// record is checked, the board is turned when the lower player is the computer, and the screen
	/// enters replay mode.
	/// </summary>
	public void OnLoad()
	{
		if (!ProcKifuRead())
			SetMsg(MSG_READ_FAIL, true);
		else if (m_nKifuKind == 0)
			OnReplay();
		else
		{
			CheckKifu();
			PLAY_SETTING settings = new PLAY_SETTING();
			app.m_Layer.SS_GetPlayInfo(ref settings);
			app.m_Layer.m_bRotated = false;
			if (settings.nDownPlayer == 1)
				app.m_Layer.m_bRotated = true;
			CancelPickKoma();
			SetLastMoveView();
			SetStatus(GS_REPLAY);
		}
		// Clears the request so the next activation starts a fresh game instead of reloading the
		// same file.
		app.m_bKifuRead = false;
		app.m_readKifuName = null;
	}
	public bool test_LoadTestKifu()
	{
		return ProcKifuRead();
	}
	/// <summary>
	/// The name uses the count plus one, because Initialize increments m_nKifuCount only after the
	/// save.
	/// </summary>
	public void setAutoSavedKifuFileName()
	{
		app.m_lastKifuName = "autokifu" + (app.m_nKifuCount + 1) + ".dat";
	}
	/// <summary>
	/// Registers this view with the layer so it can call back. It also marks every date and time
	/// slot as -1, meaning empty, before the list is read.
	/// </summary>
	public void Init_Game()
	{
		app.m_Layer.m_GameView = this;

		m_nKifuDate = new int[MAX_KIFUS];
		m_nKifuTime = new int[MAX_KIFUS];
		for (int i = 0; i < MAX_KIFUS; i++)
		{
			m_nKifuDate[i] = -1;
			m_nKifuTime[i] = -1;
		}
		readKifuList();
	}
	public bool readKifuList()
	{
		try {
		} catch( Exception e ) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// Derives scale factors against a 640x960 layout; a 1280x1920 screen gives scaleX = 2 and
	/// scaleY = 2.
	/// </summary>
	public void Create()
	{
		SCREEN_WIDTH	=	Screen.width;		
		SCREEN_HEIGHT	=	Screen.height;
		{
			scaleX = (SCREEN_WIDTH / 640.0f);
			scaleY = (SCREEN_HEIGHT / 960.0f);
			viewY = TOOLBAR_TOP;//86
			SC_WIDTH = SCREEN_WIDTH;
			SC_HEIGHT = SCREEN_HEIGHT;
			SC_BASE = TOOLBAR_TOP;//86
		}
	}
	/// <summary>
	/// A call for the state already shown does nothing. Otherwise it keeps the old state in
	/// m_nPreGS, which OnReplay and KeyPressMsg_OK test later, and tells the layer its matching
	/// status for title and replay.
	/// </summary>
	public void SetStatus( byte status)
	{
		if( m_nGS == status )
			return;

		m_nLoading	=	1;
		m_nPreGS	=	m_nGS;
		swFrame		=	0;
		LoadImg( status );
		switch( status) 
		{
		case GS_TITLE:				
			app.m_Layer.SS_SetStatus( MLayer.SS_STU_NONE ); 					
			break;
		case GS_KIFU_READ :

		case GS_KIFU_SAVE :
		break;
		case GS_REPLAY :
			app.m_Layer.SS_SetStatus(MLayer.SS_STU_REPLAY);
			break;
		}
		m_nGS	=	status;
	}
	/// <summary>
	/// Maps a screen state to its image group; states not listed give 0 (IMGST_NONE).
	/// </summary>
	public Byte getImgStatus(int status)
	{
		Byte retVal = 0;
		switch( status )
		{
		case GS_LOGO:					retVal = IMGST_LOGO;		break;
		case GS_TITLE:					retVal = IMGST_TITLE;		break;
		case GS_SETTING:				retVal = IMGST_SETTING;		break;
		case GS_OPTION:					retVal = IMGST_OPTION;		break;
		case GS_HELP:					retVal = IMGST_HELP;		break;
		case GS_KIFU_READ:			
		case GS_KIFU_SAVE:			retVal = IMGST_KIFU;		break;
		case GS_PLAY:					
		case GS_REPLAY:					
		case GS_EDIT:	
			retVal = IMGST_PLAY;		
			break;
		}
		return retVal;
	}
	/// <summary>
	/// Returns at once when the old and new states share an image group.
	/// </summary>
	public void LoadImg( int status )
	{
		Byte statLast = getImgStatus( m_nPreGS );
		Byte statNext = getImgStatus( status );
				
		if( statLast == statNext )
			return;
	}	
	/// <summary>
	/// Resets the cursor and pick state, then builds PLAY_SETTING from the app choices. In these
	/// settings, 1 marks the side that isComPlayer treats as the computer and 0 marks a human.
	/// </summary>
	public void NewGame()
	{
		InitPlay();
		if( app.m_Layer == null )
			return;
			
		app.m_Layer.SS_SetStatus( MLayer.SS_STU_PLAY );

		PLAY_SETTING settings = new PLAY_SETTING();
		// Game kind 0 is human against human, so both players are 0 and no level is set.
		if( app.m_nGameKind == 0 )
		{
			settings.nTeaiHatu = (byte)app.m_nHandi;
			settings.nUpPlayer = 0;
			settings.nDownPlayer = 0;
		}
		else
		{
			settings.nComLevel = (byte)(app.m_nLevel + 1);
			settings.nTeaiHatu = (byte)app.m_nHandi;
			// Without a handicap, first player 0 puts the computer on the upper side. With a
			// handicap, the same choice puts it on the lower side, and the reverse holds for first
			// player 1.
			if( app.m_nHandi == 0 )
			{
				if( app.m_nFirstPlayer == 0)
				{
					settings.nUpPlayer = 1;
					settings.nDownPlayer = 0;
				}
				else
				{
					settings.nUpPlayer = 0;
					settings.nDownPlayer = 1;
				}
			}
			else
			{
				if( app.m_nFirstPlayer == 0)
				{
					settings.nUpPlayer = 0;
					settings.nDownPlayer = 1;
				}
				else
				{
					settings.nUpPlayer = 1;
					settings.nDownPlayer = 0;
				}
			}
		}
		// The order matters. The play info sets the start position, CancelPickKoma reloads and
		// draws it, DeleteKifuList(-2) clears every record entry, and StartThink lets the computer
		// move at once when it has the first turn.
		app.m_Layer.SS_SetPlayInfo(ref settings, true, false);
		CancelPickKoma();
		DeleteKifuList( -2 );
		StartThink();
	}
	/// <summary>
	/// Drops any held piece and clears the target list, then redraws from a fresh copy of the
	/// layer's board. The redraw wipes the move marks and shows the last move again.
	/// </summary>
	public void CancelPickKoma()
	{
		app.m_Layer.SS_GetBoard(ref m_nBoard, ref m_nUpDai, ref m_nDownDai);
		m_nPickKoma = 0;
		m_nPickPosX = 0;
		m_nPickPosY = 0;
		m_nMovablePosNum = 0;
		DrawMainBoard();
	}
	public bool isGame_ManMan()
	{
		if (app.m_Layer == null)
			return false;
		if ( app.m_Layer.m_PlaySetting.nDownPlayer == 0 && app.m_Layer.m_PlaySetting.nUpPlayer == 0)
			return true;
		return false;
	}
	public bool isComPlayer()
	{
		if( app.m_Layer == null )
			return false;
		if( app.m_Layer.SS_GetCurrentPlayer() == 1)
			return true;
		return false;
	}
	#region Prepare For Thinking
	/// <summary>
	/// Does nothing on a human turn. On the computer's turn it starts the thinking animation, sets
	/// the engine level and starts the search from the current board. The answer comes back through
	/// OnMoveFind and FixedUpdate.
	/// </summary>
	public void StartThink()
	{
		if (isComPlayer())
		{
			swFrame				= 0;
			StartCoroutine(ThinkingAnimation());
			app.m_Layer.SS_SetEngineLevel();
			// When the layer raises m_fCheckEngine, the flag is consumed once and the side
			// opposite the one to move becomes human; when the upper side is to move, the board is
			// also unrotated.
			if (app.m_Layer.m_fCheckEngine)
			{
				app.m_Layer.m_fCheckEngine = false;
				if( app.m_Layer.m_nTurn == MLayer.SS_UP)
				{
					app.m_Layer.m_bRotated =  false;
					app.m_Layer.m_PlaySetting.nDownPlayer = 0;
				}
				else
					app.m_Layer.m_PlaySetting.nUpPlayer = 0;
			}
			app.m_Layer.SS_StartThinkFromBoard(0);
		}
	}
	#endregion
	/// <summary>
	/// Trims the record. -2 resets every entry, -1 first asks the layer to delete with -1 and then
	/// trims at the resulting current position, 0 reinitialises, and any other value deletes from
	/// that index. For example, -1 with a current position of 12 trims at 12.
	/// </summary>
	public void DeleteKifuList( int nLastPos )
	{		
		int x;
		
		int i;
		if( nLastPos == -1 )
		{
			app.m_Layer.SS_InitMoveKifu(MLayer.SS_DEL_KIFU, nLastPos);
			i = app.m_Layer.SS_GetCurrentPos();			
		}
		else if( nLastPos == -2 )
			i = 0;
		else
			i = nLastPos;
			
		if( nLastPos == -2 )
		{
			for( x=0; x<MLayer.SS_KIFU_SIZE; x++ )
				app.m_Layer.m_pKifu[ x].ResetVal();
		}
		else if( i == 0 )
			app.m_Layer.SS_InitMoveKifu(MLayer.SS_INIT_KIFU, -1);
		else
			app.m_Layer.SS_InitMoveKifu(MLayer.SS_DEL_KIFU, i);		
	}	
	/// <summary>
	/// Puts the cursor on square (5, 9) and clears the held piece, the target list, the menu and
	/// the dialog kind.
	/// </summary>
	public void InitPlay()
	{
		m_nCurX = 5;
		m_nCurY = 9;
		m_nLastCurX = 0;
		m_nLastCurY = 0;
		m_nPickKoma = 0;
		m_nMovablePosNum = 0;
		m_nGameMenu = 0;
		m_nMsgKind = 0;        
	}   
	private bool isRotated()
	{
		if( app.m_Layer == null )
			return false;
		return app.m_Layer.m_bRotated;
	}
	/// <summary>
	/// Children 0 and 1 of boardNumObj are the coordinate labels for the normal orientation and
	/// children 2 and 3 those for the turned board. All four are hidden when the option is off.
	/// </summary>
	public void Draw_BoardNum()
	{
		if( app.m_bShowBoardNum )
		{
			if( !isRotated() )
			{
				boardNumObj.transform.GetChild(0).gameObject.SetActive(true);
				boardNumObj.transform.GetChild(1).gameObject.SetActive(true);
				boardNumObj.transform.GetChild(2).gameObject.SetActive(false);
				boardNumObj.transform.GetChild(3).gameObject.SetActive(false);
			}
			else
			{
				boardNumObj.transform.GetChild(0).gameObject.SetActive(false);
				boardNumObj.transform.GetChild(1).gameObject.SetActive(false);
				boardNumObj.transform.GetChild(2).gameObject.SetActive(true);
				boardNumObj.transform.GetChild(3).gameObject.SetActive(true);
			}
		}
		else
		{
			boardNumObj.transform.GetChild(0).gameObject.SetActive(false);
			boardNumObj.transform.GetChild(1).gameObject.SetActive(false);
			boardNumObj.transform.GetChild(2).gameObject.SetActive(false);
			boardNumObj.transform.GetChild(3).gameObject.SetActive(false);
		}
	}   
	
	/// <summary>
	/// Paints the move mark on each stored target square. It does nothing while m_fKomaAnimation is
	/// set.
	/// </summary>
	public void Draw_KomaMovable()
	{
		int x, y;
		if( m_fKomaAnimation )
			return;

		for (int i = 0; i < m_nMovablePosNum; i++)
		{
			// Target 0x73 splits into column 3 (low nibble) and row 7 (high nibble), so the cell
			// named "37" is marked.
			x = (m_byMovablePos[i] & 0x0f);
			y = (m_byMovablePos[i] >> 4);
			boardObj.transform.Find(x.ToString() + y.ToString()).gameObject.GetComponent<UITexture>().mainTexture = imgMoveMark[1];
		}
	}
	public void draw_MoveableMark(Vector2 ptCenter)
	{
	}
	/// <summary>
	/// Cells are named column then row, and komas is indexed [row-1, column-1], so both refer to
	/// the same cell. An empty square clears the cell's piece layer (child 0).
	/// </summary>
	public void Draw_BoardKomas()
	{
		if (app.m_Layer == null)
			return;
		int i, j;
		for (j = 1; j < 10; j++)
		{
			for (i = 1; i < 10; i++)
			{
				short nKomaKind = m_nBoard[MakePos(i, j)];
				KomaObject komaObj = boardObj.transform.Find(i.ToString() + j.ToString()).gameObject.GetComponent<KomaObject>();
				if (nKomaKind == 0)
						komas[j-1,i-1].transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
				else
					Draw_Koma(nKomaKind, komaObj);
			}
		}
	}
	/// <summary>
	/// Column in the low nibble, row in the high nibble: (3, 7) gives 3 + 7*16 = 115 = 0x73.
	/// </summary>
	private int MakePos(int nPosX, int nPosY)
	{
		return nPosX + (nPosY << 4);
	}	
	/// <summary>
	/// The order matters. Reloading the images applies a changed piece style, then the board copy
	/// is refreshed, and then the cell backgrounds are cleared before the last-move mark is drawn
	/// on them. Pieces and stands are drawn last, on their own child layers.
	/// </summary>
	public void DrawMainBoard()
	{
		LoadImg_Koma();
		
		app.m_Layer.SS_GetBoard(ref m_nBoard, ref m_nUpDai, ref m_nDownDai);
		ResetMovablePos();
		// 마우스 움직임을 보여주는 가로 세로 번호를 보여주는것은 환경설정에서 설정하게 하면 된다.
		Draw_BoardNum();
		Draw_LastMove(true);
		Draw_BoardKomas();	
		Draw_Dai();
	}
	/// <summary>
	/// Kinds 1 to 7 map to stand slots named "1" to "7". A count of 1 shows the piece without a
	/// number, and an empty slot clears both the piece and the number layers.
	/// </summary>
	public void Draw_Dai()
	{
		int i, k;
		KomaObject pt = null;
		for(i=1; i<8; i++)
		{
			if( m_nDownDai[i] > 0 )
			{
				k = m_nDownDai[i];
				pt = downDaiObj.transform.Find(i.ToString()).gameObject.GetComponent<KomaObject>();
				Draw_Koma((byte)i, pt);
				if( k < 2 )
				{
					pt.gameObject.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
				}
				else
					Draw_DaiNumber( k, pt );
			} 
			else
			{
				pt = downDaiObj.transform.GetChild(i).gameObject.GetComponent<KomaObject>();
				pt.gameObject.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
				pt.gameObject.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
			}
			if( m_nUpDai[i] > 0)
			{
				k = m_nUpDai[i];
				pt = upDaiObj.transform.Find(i.ToString()).gameObject.GetComponent<KomaObject>();
				// Adding the 0x80 bit to the kind makes Draw_Koma use side-1 textures for the
				// upper stand.
				Draw_Koma((byte)(i | 0x80), pt);
				if( k < 2 )
				{
					pt.gameObject.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
				}
				else
					Draw_DaiNumber( k, pt );
			}
			else
			{
				pt = upDaiObj.transform.GetChild(i).gameObject.GetComponent<KomaObject>();
				pt.gameObject.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
				pt.gameObject.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
			}
		}	
	}
	
	/// byKomaKind : 駒の種類, ptCenter : ドローイングする座標
	public void Draw_Koma(short byKomaKind, KomaObject ptCenter)
	{
		if (imgKoma == null)
		{
			return;
		}
		int nKind;	//0:先手, 1:後手
		// Code 0x85 gives side 1 and kind 5; code 0x05 gives side 0 and kind 5. If the slot for
		// that kind is null, the cell keeps whatever texture it had.
		nKind = (byKomaKind >> 7) & 1;
		byKomaKind &= 0x0f;
		
		// On a turned board, kind 8 is drawn with the slot-0 image of the same side.
		if (byKomaKind == 8 && isRotated())
			byKomaKind = 0;
		if (imgKoma[0, byKomaKind] == null || imgKoma[1, byKomaKind] == null) 
		{
			return;
		}
		if( nKind == 0)
			ptCenter.gameObject.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = imgKoma[0, byKomaKind];
		else
			ptCenter.gameObject.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = imgKoma[1, byKomaKind];
	}
	/// <summary>
	/// Sets the count label for two or more pieces; imgpKomaNum has textures for 2 to 18 and nulls
	/// for 0 and 1.
	/// </summary>
	public void Draw_DaiNumber(int nCount, KomaObject pt)
	{
		if( imgpKomaNum == null )
			return;

		if (imgpKomaNum[nCount] == null) {
			return;
		}
		if( nCount > 1)
			pt.gameObject.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = imgpKomaNum[nCount];

	}



	/// <summary>
	/// Picks the square to highlight. In edit mode it is the picked square. With nothing held it is
	/// the last move's destination, and nothing is drawn when that is (0, 0). With a piece held it
	/// is the held piece's square.
	/// </summary>
	public void Draw_LastMove( bool bEnable = true )
	{
		KomaObject pt;
		if( m_nGS == GS_EDIT )
		{
			if( m_nPickPosX < 1 || m_nPickPosX > 9 )
				return;
			if( m_nPickPosY < 1 || m_nPickPosY > 9 )
				return;

			// local
			pt = boardObj.transform.Find(m_nPickPosX.ToString() + m_nPickPosY.ToString()).gameObject.GetComponent<KomaObject>();
		}
		else if( m_nPickKoma == 0)
		{
			if( m_nLastCurX == 0 || m_nLastCurY == 0)
				return;

			// local
			pt = boardObj.transform.Find(m_nLastCurX.ToString() + m_nLastCurY.ToString()).gameObject.GetComponent<KomaObject>();
		}
		else
		{
			if( m_nPickPosX > 9 || m_nPickPosY > 9 || m_nPickPosX < 0 || m_nPickPosY < 0)
				return;		
			// local
			pt = boardObj.transform.Find(m_nPickPosX.ToString() + m_nPickPosY.ToString()).gameObject.GetComponent<KomaObject>();
			if (pt == null)
				return;
		}

		Draw_LastMoveMark(pt, bEnable);
	}
	/// <summary>
	/// The cell background shows the move mark only when bEnable is true and the app's last-move
	/// option is on; otherwise it is cleared.
	/// </summary>
	public void Draw_LastMoveMark(KomaObject ptCenter, bool bEnable)
	{
		if (imgMoveMark == null)
			return;
		if (imgMoveMark[0] == null)
			return;
		if( bEnable && app.m_bShowLastMove )
			ptCenter.gameObject.GetComponent<UITexture>().mainTexture = imgMoveMark[0];
		else
			ptCenter.gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
	}    
	// 이동 가능한 곳을 그림
	public void SearchMovablePos(short nPos)
	{
		// Lists the squares the piece on nPos can reach, testing every board square against a
		// fresh copy of the layer's board.
		m_nMovablePosNum = 0;                                                           
		short nSrcKind = 0;
		short nPosTo;
        short[] m_nLocalBoard = new short[256];
        byte[] m_nLocalUpDai = new byte[8];
        byte[] m_nLocalDownDai = new byte[8];
        app.m_Layer.SS_GetBoard(ref m_nLocalBoard, ref m_nLocalUpDai, ref m_nLocalDownDai);
        nSrcKind = m_nLocalBoard[nPos];

		// The loop runs over 0x11 to 0xA9 and skips any value whose row or column nibble is 0 or
		// above 9, which leaves exactly the 81 squares.
		for( nPosTo = 0x11; nPosTo < 0xaa; nPosTo++ )
		{
			if( (nPosTo >> 4 & 0x0f) == 0 || (nPosTo >> 4 & 0x0f) > 9 || (nPosTo & 0x0f) == 0 || (nPosTo & 0x0f) > 9 )
				continue;

			int nResult = app.m_Layer.SS_CheckMoveable(ref m_nLocalBoard, ref m_nLocalUpDai, ref m_nLocalDownDai, nPos, nPosTo, nSrcKind);
			// Result codes 0, 1 and 2 all count as reachable, the same set ProcHumMove accepts
			// before playing a move.
			if( nResult == 0 || nResult == 2 || nResult == 1 )
			{
				m_byMovablePos[m_nMovablePosNum] = nPosTo;
				m_nMovablePosNum ++;
			}
		}		
		Draw_KomaMovable();
	}	
	// 打つことができる位置を探す
	public void SearchUtsuablePos()
	{
		// Lists the squares where the held piece m_nPickKoma can be dropped. Only result 0 counts
		// here.
		m_nMovablePosNum = 0;
		int nResult;
		int nPosTo;
		
		for( nPosTo=0x11; nPosTo<0xaa; nPosTo++)
		{
			if( ( nPosTo >> 4 & 0x0f ) == 0 || ( nPosTo >> 4 & 0x0f ) > 9 || ( nPosTo & 0x0f ) == 0 || ( nPosTo & 0x0f ) > 9 )
				continue;
			short nPos2 = (short)nPosTo;
			short nSrcKind2 = (short)m_nPickKoma;
			// On a turned board the layer works in unrotated terms. The square is mirrored through
			// 0xAA - pos (0x73 becomes 0x37) and the 0x80 side bit is toggled, but the stored
			// target stays in screen coordinates.
			if( app.m_Layer.m_bRotated )
			{
				nPos2 = (short)(0xaa-nPos2);
				if( ( nSrcKind2 & 0x80 ) != 0)
					nSrcKind2 &= 0x7f;
				else
					nSrcKind2 |= 0x80;
			}
			
			// Source position 255 means a drop from the stand, the same marker ProcHumMove tests.
			nResult = app.m_Layer.SS_CheckMoveable(255, nPos2, nSrcKind2);
			if( nResult == 0)
			{
				m_byMovablePos[m_nMovablePosNum] = (short)nPosTo;
				m_nMovablePosNum ++;
			}
		}
		Draw_KomaMovable();
	}
	// 해당 위치로 갈 수 있는지 체크
	public bool isMovablePos(int nPosX, int nPosY)
	{
		// False when nothing is held or when the tap is on the held piece's own square. Otherwise
		// it scans the target list from the last search.
		int nPos = MakePos(nPosX, nPosY);
		bool fResult = false;
		
		if( m_nPickKoma == 0)
			return false;
		
		if( m_nPickPosX == nPosX && m_nPickPosY == nPosY)
			return false;
		
		for(int i=0; i<m_nMovablePosNum; i++)
		{
			if( m_byMovablePos[i] == nPos)
			{
				fResult = true;
				break;
			}
		}
		return fResult;
	}	
	
	// reset movable pos label
	public void ResetMovablePos()
	{
		// Clears the background texture of every board cell, which removes both the move marks and
		// the last-move mark; the pieces on child 0 stay.
		for(int i = 0 ; i < boardObj.transform.childCount;i++)
		{
			boardObj.transform.GetChild(i).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
		}

	}

	/// <summary>
	/// Plays the human move given in screen coordinates. It fills in the moving piece, converts the
	/// move to the layer's orientation, checks it, plays it and redraws. It then hands off to
	/// procHumMove for the repetition test and the computer's reply.
	/// </summary>
	public void ProcHumMove( ref MOVE move )
	{
		short sPiece;	// 手

		short[] m_nLocalBoard = new short[256];
		byte[] m_nLocalUpDai = new byte[8];
		byte[] m_nLocalDownDai = new byte[8];

		app.m_Layer.SS_GetBoard(ref m_nLocalBoard, ref m_nLocalUpDai, ref m_nLocalDownDai);

		// Source 255 is a drop, so the piece code comes from the move itself rather than from the
		// board.
		if( move.nSrcPos == 255 )
			sPiece = move.nSrcKind;
		else
			sPiece = m_nLocalBoard[move.nSrcPos];
		move.nSrcKind = sPiece;

		// Rotation happens after the piece is read, because the local board copy and nSrcPos are
		// still in screen orientation at that point.
		if (app.m_Layer.m_bRotated)
			app.m_Layer.RotateMove(ref move);
		
		switch( app.m_Layer.SS_CheckMoveable( move.nSrcPos, move.nDstPos, move.nSrcKind ) )
		{
		case -5 :
			{
				SetMsg( MSG_FULL_KIFU, true);	// 千日手です
			}
			break;
		case 0:
		case 1:
		case 2:
			{
				short nDstKind;	// 移動先の相手の駒
				// The move is already rotated here, so its destination is mirrored back through
				// 0xAA - pos to read the captured piece from the unrotated local board.
				nDstKind = m_nLocalBoard[app.m_Layer.m_bRotated ? 0xaa - move.nDstPos : move.nDstPos];
				
				MOVE tmpmove = new MOVE();
				tmpmove.nSrcPos = move.nSrcPos;
				tmpmove.nDstPos = move.nDstPos;
				// For a promoting move on an already promoted code (kind above 8), 8 is taken off
				// the recorded piece; for example, kind 10 is stored as 2.
				if( move.nNaru == 8 )			// 成る場合
				{
					if( (sPiece & 0x0f) > 8)	// 既に成っている場合
						sPiece -= 8;
				}
				tmpmove.nSrcKind = sPiece;
				tmpmove.nDstKind = nDstKind;
				tmpmove.nNaru = move.nNaru;
				app.m_Layer.SS_PlayMove(ref move);
				{
					short[] m_nNewBoard = new short[256];
					byte[] m_nNewUpDai = new byte[8];
					byte[] m_nNewDownDai = new byte[8];

					app.m_Layer.SS_GetBoard(ref m_nNewBoard, ref m_nNewUpDai, ref m_nNewDownDai);
					DrawMainBoard();
					// Tests whether the opponent is now in check on the new board; a piece code
					// above 128 selects side 0, otherwise side 1. With animations on, this only
					// sets bWangShouAni for ProcKomaAnimation to play.
					bool isOute = app.m_Layer.CheckOuteStatus(ref m_nNewBoard, ref m_nNewUpDai, ref m_nNewDownDai, sPiece > 128 ? 0 : 1);
					if(isOute && app.m_bAnim)
						bWangShouAni = true;
					SoundManager.Instance.playKomaSE();
				}
				// tmpmove holds the unrotated source and destination, so the effect drawn later
				// lands on the right cell.
				procHumMove(ref tmpmove);
			}
			break;
		}
	}
	
	#region Play Koma Animation
	/// <summary>
	/// Plays the move effect on the destination cell while touch and scroll are blocked. It then
	/// plays the check effect if one is pending and continues the game: endFlag 1 starts the
	/// computer's search, and endFlag 2 finishes a computer move with ret as its code.
	/// </summary>
	public IEnumerator ProcKomaAnimation(MOVE move, int endFlag, int ret = -1)
	{
		blockTouch = true;
		// Waits for a running promotion effect to finish so the two effects do not overlap.
		while(naruAniObj.activeSelf)
		{
			yield return new WaitForSeconds(0.1f);
		}
		DisableScrollView();

		SoundManager.Instance.playKomaSE();
		// 目的地に動画を入れる
		int x = move.nDstPos % 16;
		int y = move.nDstPos / 16;
		if(isRotated())
		{
			x = 10 - x;
			y = 10 - y;
		}
		GameObject dstKoma = boardObj.transform.Find(x.ToString() + y.ToString()).gameObject;
		// The effect is raised 87.2 units above the cell centre and drawn at double scale, then
		// shrunk back to half scale when it ends.
		komaAniObj.transform.localPosition = new Vector3(dstKoma.transform.localPosition.x, dstKoma.transform.localPosition.y + 87.2f, 0);
		komaAniObj.transform.localScale = new Vector3(2, 2, 2);
		for (int i = 0; i < 20; i++)
		{
			komaAniObj.GetComponent<UITexture>().mainTexture = effect_1_Tex[i];
			yield return new WaitForSeconds(0.01f);
		}
		komaAniObj.GetComponent<UITexture>().mainTexture = imgTrans;
		komaAniObj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		EnableScrollView();
		blockTouch = false;

		// The check effect plays after the move effect. Its a frames are used when the side to
		// move matches the side on the upper part of the screen (SS_UP, or SS_DOWN when the board
		// is turned); otherwise its b frames are used.
		if(bWangShouAni)
		{
			blockTouch = true;
			DrawMainBoard();
			SoundManager.Instance.playOuteSE();
			int nTurn = MLayer.SS_UP;
			if(isRotated())
			{
				nTurn = MLayer.SS_DOWN;
			}

			bool bPlayer = false;
			if(app.m_Layer.m_nTurn == nTurn)
			{
				bPlayer = true;
			}

			wangshouAniObj.SetActive(true);
			if(bPlayer)
			{
				for (int i = 0; i < 13; i++)
				{
					wangshouAniObj.GetComponent<UITexture>().mainTexture = effect_3_a_Tex[i];
					yield return new WaitForSeconds(0.06f);
				}
			}
			else
			{
				for (int i = 0; i < 13; i++)
				{
					wangshouAniObj.GetComponent<UITexture>().mainTexture = effect_3_b_Tex[i];
					yield return new WaitForSeconds(0.06f);
				}			
			}
			wangshouAniObj.SetActive(false);
			blockTouch = false;
			bWangShouAni = false;	
		}

		// Continuing only after both effects lets the computer start thinking or show a result
		// message without cutting an animation short.
		if(endFlag == 1)
		{
			StartThink();
		}
		else if(endFlag == 2)
		{
			procComMove(ref move, ret);
		}
	}
	/// <summary>
	/// Runs procHumMove after a delay in seconds, as a coroutine.
	/// </summary>
	private IEnumerator _procHumMove(MOVE move, float delay)
	{
		yield return new WaitForSeconds(delay);
		procHumMove(ref move);
	}
	/// <summary>
	/// Refreshes the last-move square and the board, then asks the layer about repetition. A return
	/// of 1 stops here without starting the computer's turn; otherwise the move effect or
	/// StartThink follows.
	/// </summary>
	public void procHumMove(ref MOVE move)
	{
		SetLastMoveView();
		CancelPickKoma();
		// 千日手チェック
		int nReturn;
		nReturn = app.m_Layer.SS_CheckSennitite();
		if( nReturn == 1 )
		{
			return;
		}	
		if(app.m_bAnim)
			StartCoroutine(ProcKomaAnimation(move, 1));
		else
			StartThink();
	}

	/// <summary>
	/// Marks the last move's destination only when the record has a position past the start and the
	/// move has a valid source and a non-zero destination. A destination of 0x73 gives (3, 7);
	/// anything else clears the mark to (0, 0).
	/// </summary>
	public void SetLastMoveView()
	{
		int nDstPos = 0;
		int nCurPos =  app.m_Layer.SS_GetCurrentPos();
		MOVE tmpMove = new MOVE();
		app.m_Layer.SS_GetLastMove(ref tmpMove);
		nDstPos = tmpMove.nDstPos;
		
		if( tmpMove.nSrcPos >= 0 && nCurPos > 0 && nDstPos != 0 )
		{
			m_nLastCurX = (byte)(nDstPos & 0x0f);	m_nLastCurY = (byte)(nDstPos >> 4);
		}
		else
		{
			m_nLastCurX = 0;		m_nLastCurY	= 0;
		}
	}
	#endregion

	// コンピューターの考えを取得
	public void OnMoveFind()
	{
		// Called while playing when the computer is to move. It stores the engine's move and
		// return code and leaves their processing to FixedUpdate on the main update loop.
		if( app.m_Layer.SS_GetStatus() != MLayer.SS_STU_PLAY )
			return;

		if( app.m_Layer.SS_GetCurrentPlayer() !=  1)
			return;

		MOVE move = new MOVE();
		m_nResult = app.m_Layer.SS_GetMove(ref move);
		findMove = move;

	}

	// get a next move from engine thread
	public void ProcComMove( ref MOVE move, int nRetCode )
	{
		// Handles the computer's result code. Codes -2, 3, -4 and -3 end with a message or nothing
		// and play no move. Any other code plays the move, then sets up the check effect and
		// finishes through procComMove.
		switch( nRetCode )
		{
		case -2 :
			{
				MOVE cMove = new MOVE();
				app.m_Layer.SS_GetLastMove(ref cMove);
				// After code -2, the loss-by-pawn-drop-mate message appears only when the last
				// recorded move was a drop (source 255) of kind 1; otherwise the method returns
				// silently.
				if((cMove.nSrcKind & 0x7f) == 0x01 && cMove.nSrcPos == 255)
				{
					SetMsg( MSG_UTIFUTUMI, true);
				}
				return;
			}
		case 3:
			{
				SetMsg( MSG_YOUWIN, true );
			}	
			return;
		case -4:
		case -3:
			SetMsg( MSG_YOUWIN, true ); 
			return;
			
		default:
			// A failed play ends the game: -5 shows MSG_FULL_KIFU and any other non-zero value
			// counts as a win for the human.
			int nResult = app.m_Layer.SS_PlayMove( ref move );
			if( nResult != 0)
			{
				if( nResult == -5 )
				{
					SetMsg( MSG_FULL_KIFU, true);	// 千日手的
				}
				else
				{
					SetMsg( MSG_YOUWIN, true );
				}
				return;
			}
			
			PLAY_SETTING setting = new PLAY_SETTING();
			app.m_Layer.SS_GetPlayInfo(ref setting);
			int nPosX = 0, nPosY = 0;
			// Which square is read back depends on whether the computer plays the upper side, so
			// that the piece tested for check is the one just moved.
			if( setting.nUpPlayer == 1)
			{
				nPosX = (move.nDstPos & 0x0f);
				nPosY = (move.nDstPos >> 4 & 0x0f);
			}	
			else
			{
				nPosX = 10 - move.nDstPos & 0x0f;
				nPosY = 10 - (move.nDstPos >> 4) & 0x0f;
			}
			
			short nKind = 0;
			short[] m_nLocalBoard = new short[256];
			byte[] m_nLocalUpDai = new byte[8];
			byte[] m_nLocalDownDai = new byte[8];
			app.m_Layer.SS_GetBoard(ref m_nLocalBoard, ref m_nLocalUpDai, ref m_nLocalDownDai);

			nKind = m_nLocalBoard[nPosX + (nPosY<<4)];
			bool isOute = app.m_Layer.CheckOuteStatus(ref m_nLocalBoard, ref m_nLocalUpDai, ref m_nLocalDownDai, nKind > 128 ? 0 : 1);

			// A check either sets up the check effect or, with animations off and the check option
			// on, shows the check dialog; code 2 skips the dialog because procComMove will report
			// the loss.
			if(isOute)
			{
				if(app.m_bAnim)
					bWangShouAni = true;
                else if (app.m_bOute && nRetCode != 2)
                    SetMsg(MSG_OTE, true);
			}

			// play sound
			if (app.m_bAnim)
			{
				DrawMainBoard();
				StartCoroutine(ProcKomaAnimation(move, 2, nRetCode));
			}
			else
			{
				SoundManager.Instance.playKomaSE();
				procComMove(ref move, nRetCode);
			}
			break;
		}
	}
	/// <summary>
	/// Finishes a computer move by refreshing the board copy, the last-move square and the
	/// repetition state. It shows check for code 1 or the loss for code 2, then redraws.
	/// </summary>
	public void procComMove( ref MOVE move, int nRetCode )
	{      
		app.m_Layer.SS_GetBoard(ref m_nBoard, ref m_nUpDai, ref m_nDownDai);
		SetLastMoveView();
		app.m_Layer.SS_CheckSennitite();
		if(nRetCode == 1)
		{
			SetMsg( MSG_OTE, true);
		}
		else if(nRetCode == 2)
		{
			SetMsg( MSG_YOULOSE, true);
		}
		DrawMainBoard();
	}
	/// <summary>
	/// Validates the record up to the current position and then replays the board directly to that
	/// position. It returns false only when SS_CheckKifu gives 0.
	/// </summary>
	public bool CheckKifu()
	{
		int m_nCheckPos = app.m_Layer.SS_GetCurrentPos();
		int nFinalResult = app.m_Layer.SS_CheckKifu( m_nCheckPos );
		app.m_Layer.SS_Replay_Direct( m_nCheckPos );
		if( nFinalResult == 0 )
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Resumes play from the loaded or replayed position. It turns the board when the lower player
	/// is the computer and switches both this screen and the layer to play. Touch stays disabled
	/// until one of the branches below re-enables it.
	/// </summary>
	public void OnReplay()
	{
		enableUserAction(false);
		// 棋譜が正しいか確認する
		PLAY_SETTING settings = new PLAY_SETTING();
		app.m_Layer.SS_GetPlayInfo(ref settings);
		CheckKifu();
		
		app.m_Layer.m_bRotated = false;
		if( settings.nDownPlayer == 1)
			app.m_Layer.m_bRotated = true;
        
		CancelPickKoma();
        
		SetLastMoveView();
		
		SetStatus( GS_PLAY );
		app.m_Layer.SS_SetStatus( MLayer.SS_STU_PLAY );
		
		if( m_nCurX == 0)
			m_nCurX = 1;

		// Coming from replay, the moves after the position being viewed are deleted so play
		// continues from there.
		if( m_nPreGS == GS_REPLAY )
			DeleteKifuList( -1 );
		
		// A pending repetition result picks its dialog by offset from MSG_SENNITITE: 1 gives 16, 2
		// gives 17 and 3 gives 18.
		if( m_nSeniti != 0)
		{
			SetMsg( (byte)(MSG_SENNITITE + m_nSeniti - 1) );	// 千日手の
			m_nSeniti = 0;
			enableUserAction(true);
		}
		else
		{
			RefreshToolbarBtn();
			enableUserAction(true);
			StartThink();
			// If the human is to move and has no escape, the loss is reported at once.
			if( !isComPlayer() )
			{
				bool isTsumi = app.m_Layer.SS_CheckTsumi();
				if( isTsumi )
				{
					SetMsg( MSG_YOULOSE, true );
					m_nSeniti = 0;
				}
			}
		}
	}
	public void EndApply()
	{
	}
	#region Function for Dialog

	/// <summary>
	/// Shows the object after 0.2 seconds and re-enables the header, dialog and menu buttons at
	/// that point.
	/// </summary>
	public void ShowObject(GameObject obj)
	{
		StartCoroutine(_ShowObject(obj, 0.2f));
	}
	private IEnumerator _ShowObject(GameObject obj, float delay)
	{
		yield return new WaitForSeconds(delay);
		enableUserAction(true);
		obj.SetActive(true);
	}
	/// <summary>
	/// Hides the object after 0.2 seconds. The panel named "AfxDialogBox" turns transparent
	/// immediately and gets its alpha back once it is inactive, so it can be shown again at full
	/// opacity.
	/// </summary>
	public void HideObject(GameObject obj)
	{
		enableUserActionForSave(false);
		if(obj.name.Equals("AfxDialogBox"))
			obj.GetComponent<UIPanel>().alpha = 0;

		StartCoroutine(_HideObject(obj, 0.2f));
	}
	private IEnumerator _HideObject(GameObject obj, float delay)
	{
		yield return new WaitForSeconds(delay);
		if(obj.name.Equals("AfxDialogBox"))
			obj.GetComponent<UIPanel>().alpha = 1;
		enableUserAction(true);
		enableUserActionForSave(true);
		obj.SetActive(false);
	}
	#endregion

	/// <summary>
	/// Maps a repetition kind to its dialog: 1 is a draw, 2 is a loss by repeated check and 3 is a
	/// win by repeated check; other values show nothing.
	/// </summary>
	public void ProcSennichiteMove( int nKind)
	{
		switch( nKind)
		{
		case 1:	// 千日手
			SetMsg( MSG_SENNITITE, true ); 
			break;
			
		case 2:	// 連続王手の千日手(負け)
			SetMsg( MSG_CONTINUEOTE_LOSE, true ); 
			break;
			
		case 3:	// 連続王手の千日手(勝ち)
			SetMsg( MSG_CONTINUEOTE_WIN, true );
			break;
		}	
	}	// end procSennichiteMove

	/// <summary>
	/// Shows a dialog or result for the given kind. When the win/lose effect is requested and
	/// animations are on, WinLoseAnimation plays first and calls SetMsg again with false. That
	/// second call reaches the result animations in the switch below.
	/// </summary>
	public void SetMsg( byte nMsgKind, bool bWinLoseAnim = true)
	{
		zoomOut();

		if(bWinLoseAnim)
		{
			if ( nMsgKind == MSG_YOUWIN || nMsgKind == MSG_CONTINUEOTE_WIN)
			{
				if (app.m_bAnim) {
					StartCoroutine(WinLoseAnimation(true, nMsgKind));
					return;
				}
			}

			if (nMsgKind == MSG_YOULOSE || nMsgKind == MSG_CONTINUEOTE_LOSE || nMsgKind == MSG_UTIFUTUMI)
			{
				if (app.m_bAnim) {
					StartCoroutine(WinLoseAnimation(false, nMsgKind));
					return;
				}
			}
		}

		// local
		if (nMsgKind == MSG_NARU || nMsgKind == MSG_TEBAN)
			m_nMsgSel = 0;
		else
		{
            // Non-choice dialogs start with only the OK button; Msg_OK and Msg_YES_NO set the
            // buttons again when the dialog opens.
            messageBox.transform.GetChild(2).gameObject.SetActive(false);
            messageBox.transform.GetChild(3).gameObject.SetActive(false);
            messageBox.transform.GetChild(4).gameObject.SetActive(true);

            m_nMsgSel = 1;
		}

		// Stored before the dialog appears so the button handlers act on this kind.
		m_nMsgKind = nMsgKind;

        switch(m_nMsgKind)
        {
            case MSG_TERMINATE:
                Msg_YES_NO("アプリを終了しますか？");
                break;
            case MSG_TITLE:
                Msg_YES_NO("タイトル画面へ\n戻りますか？");
                break;
            case MSG_SAVE:
                Msg_YES_NO("棋譜を保存しますか？");
                break;
            case MSG_TORYO:
                Msg_YES_NO("投了しますか？");
                break;
            case MSG_NEW:
                Msg_YES_NO("新規に対局しますか？");
                break;
            case MSG_NARU:
                Msg_YES_NO("成りますか？");
                break;
            case MSG_BAKO:
                Msg_YES_NO("駒を全て駒箱に入れます。よろしいですか？");
                break;
            case MSG_DEL_CONFIRM:
                Msg_YES_NO("棋譜データを削除します。実行しますか？");
                break;
            case MSG_SAVE_CONFIRM:
                Msg_YES_NO("すでに棋譜データが\n保存されています。\n上書きしますか？");
                break;
			case MSG_TEBAN:
                Msg_Turn("先手・後手のどちらで対局を再開しますか？");
                break;
			case MSG_SAVEEND:
                Msg_OK("棋譜の保存を完了しました。");
                break;
			case MSG_READEND:
                Msg_OK("棋譜の読込が完了しました。");
                break;
			case MSG_OTE:
                Msg_OK("王手です。");
                break;
			case MSG_UTIFUTUMI:
                Msg_OK("打ち歩詰みです。あなたの負けです。");
                break;
			case MSG_BEE_OTE:
                Msg_OK("王手です。再度編集してください。");
                break;
			case MSG_BEE_NIHU:
                Msg_OK("二歩です。再度編集してください。");
                break;
			case MSG_BEE_BOARD:
                Msg_OK("不正局面です。再度編集してください。");
                break;
			case MSG_READ_FAIL:
                Msg_OK("棋譜の読込が失敗しました。");
                break;
			case MSG_INIT_FAIL:
                Msg_OK("メモリが不足して、初期化に失敗しました。");
                break;
			case MSG_TORYO_LOSE:
                animateResult(RESULT_RESIGN);
                break;
			case MSG_YOULOSE:
                animateResult(RESULT_LOSE);
                break;
			case MSG_CONTINUEOTE_WIN:
                animateResult(RESULT_WIN);
                break;
			case MSG_YOUWIN:
                animateResult(RESULT_WIN);
                break;
			case MSG_CONTINUEOTE_LOSE:
                animateResult(RESULT_LOSE);
                break;
			case MSG_SENNITITE:
                animateResult(RESULT_DRAW);
                break;
			case MSG_FULL_KIFU:
                animateResult(RESULT_DRAW);
                break;
        } // end switch nMsgKind

	}
	
	/// <summary>
	/// Each result starts a coroutine that ends in KeyPressMsg_OK, which records the end of the
	/// game and switches to replay.
	/// </summary>
	public void animateResult(int nMsg)
	{
		switch(nMsg)
		{
		case RESULT_RESIGN:
			StartCoroutine(ResignAnimation());
			break;
		case RESULT_WIN:
			StartCoroutine(WinAnimation(true));
			break;
		case RESULT_LOSE:
			StartCoroutine(WinAnimation(false));
			break;
		case RESULT_DRAW:
			StartCoroutine(DrawAnimation());
			break;
		}
	}
	/// <summary>
	/// Blocks touch while the resign banner slides in, then ends the game through the OK handler.
	/// </summary>
	private IEnumerator ResignAnimation()
	{
		blockTouch = true;
		yield return new WaitForSeconds(0.2f);
		resignAniObj.SetActive(true);
		// Eleven steps of 80 ms each: child 0 goes from -220 to -120 and child 1 from 320 to 220.
		for (int i = 10; i >= 0; i--)
		{
			resignAniObj.transform.GetChild(0).gameObject.transform.localPosition = new Vector3(-220 + (10-i)*10, 0, 0);
			resignAniObj.transform.GetChild(1).gameObject.transform.localPosition = new Vector3(220 + i * 10, 0, 0);
			yield return new WaitForSeconds(0.08f);
		}
		yield return new WaitForSeconds(1);
		resignAniObj.SetActive(false);
		// Forces the game-ending branch of KeyPressMsg_OK whatever message led here.
		m_nMsgKind = MSG_YOULOSE;
		KeyPressMsg_OK();
		RefreshToolbarBtn();
		blockTouch = false;	
	}
	/// <summary>
	/// Same pattern with four pieces: children 0 and 1 move right by 100 and children 2 and 3 move
	/// left by 100, then the banner holds for 1.5 seconds.
	/// </summary>
	private IEnumerator DrawAnimation()
	{
		blockTouch = true;
		yield return new WaitForSeconds(0.2f);
		drawAniObj.SetActive(true);
		for (int i = 10; i >= 0; i--)
		{
			drawAniObj.transform.GetChild(0).gameObject.transform.localPosition = new Vector3(-490 + (10-i)*10, 0, 0);
			drawAniObj.transform.GetChild(1).gameObject.transform.localPosition = new Vector3(-230 + (10-i)*10, 0, 0);
			drawAniObj.transform.GetChild(2).gameObject.transform.localPosition = new Vector3(130 + i * 10, 0, 0);
			drawAniObj.transform.GetChild(3).gameObject.transform.localPosition = new Vector3(390 + i * 10, 0, 0);
			yield return new WaitForSeconds(0.08f);
		}
		yield return new WaitForSeconds(1.5f);
		drawAniObj.SetActive(false);
		m_nMsgKind = MSG_YOULOSE;
		KeyPressMsg_OK();
		RefreshToolbarBtn();
		blockTouch = false;	
	}
	/// <summary>
	/// Loads the win or loss textures, then slides the two text halves toward the centre over
	/// eleven 80 ms steps.
	/// </summary>
	private IEnumerator WinAnimation(bool bWin)
	{
		blockTouch = true;
		yield return new WaitForSeconds(0.2f);

		winloseAniObj.SetActive(true);
		if(bWin)
		{
			winloseAniObj.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Images/gameendwinflower_1");
			winloseAniObj.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Images/gameendwin_1");
			winloseAniObj.transform.GetChild(2).gameObject.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Images/gameendwin_2");
		}
		else
		{
			winloseAniObj.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Images/gameendloseflower_1");
			winloseAniObj.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Images/gameendlose_1");
			winloseAniObj.transform.GetChild(2).gameObject.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Images/gameendlose_2");
		}

		// For a win, child 1 goes from (-220, -25) to (-170, 0) and child 2 from (270, 25) to
		// (220, 0); for a loss the vertical offsets are flipped.
		int nWin = bWin ? 1 : -1;
		for (int i = 10; i >=0; i--)
		{
			winloseAniObj.transform.GetChild(1).gameObject.transform.localPosition = new Vector3(-220 + (10-i)*5, -i * 2.5f * nWin, 0);
			winloseAniObj.transform.GetChild(2).gameObject.transform.localPosition = new Vector3(220 + i * 5, i * 2.5f * nWin, 0);
			yield return new WaitForSeconds(0.08f);
		}
		yield return new WaitForSeconds(1.5f);
		winloseAniObj.SetActive(false);
		m_nMsgKind = MSG_YOULOSE;
		KeyPressMsg_OK();
		RefreshToolbarBtn();
		blockTouch = false;	
	}
	/// <summary>
	/// messageBox child 1 is the text label, children 2 and 3 are the yes and no buttons, and child
	/// 4 is the OK button.
	/// </summary>
	private void Msg_YES_NO(string sMessage)
	{
		ShowObject(messageBox);

		messageBox.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = sMessage;
		messageBox.transform.GetChild(2).gameObject.SetActive(true);
		messageBox.transform.GetChild(3).gameObject.SetActive(true);
		messageBox.transform.GetChild(4).gameObject.SetActive(false);
	}
	private void Msg_OK(string sMessage)
    {
        ShowObject(messageBox);

        messageBox.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = sMessage;
		messageBox.transform.GetChild(2).gameObject.SetActive(false);
        messageBox.transform.GetChild(3).gameObject.SetActive(false);
        messageBox.transform.GetChild(4).gameObject.SetActive(true);
    }
    private void Msg_Turn(string sMessage)
    {
        ShowObject(messageBox);

        messageBox.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = sMessage;
        messageBox.transform.GetChild(2).gameObject.SetActive(true);
        messageBox.transform.GetChild(3).gameObject.SetActive(true);
        messageBox.transform.GetChild(4).gameObject.SetActive(false);
    }
	/// <summary>
	/// Closes the dialog and acts on the stored kind. After a finished load or save it resumes play
	/// or enters replay. After any game-ending kind it records an SS_TORYO move, reloads the board
	/// and switches to replay.
	/// </summary>
	public void KeyPressMsg_OK()
	{
		enableUserAction(false);
		HideObject(messageBox);
		switch( m_nMsgKind )
		{
		// A record of kind 0 resumes as a game; other records open in replay mode.
		case MSG_READEND :		// 棋譜読込終了後に表示する
			if( m_nKifuKind == 0)
				OnReplay();	// 棋譜を見る
			else
				SetStatus( GS_REPLAY );
			break;
		case MSG_SAVEEND :
			if( m_nPreGS == GS_PLAY )
				OnReplay();	// 棋譜を見る
			else
				SetStatus( GS_REPLAY );
			break;
		case MSG_YOULOSE:		// 自玉詰み
		case MSG_SENNITITE:		// 千日手
		case MSG_CONTINUEOTE_WIN:	// 連続王手の千日手(人間の勝ち)
		case MSG_CONTINUEOTE_LOSE:	// 連続王手の千日手(コンピュータの勝ち)
		case MSG_YOUWIN:			// 人間の勝ち
		case MSG_UTIFUTUMI:			// コンピュータの勝ち
		case MSG_FULL_KIFU:			// 千日手
		{
			// The SS_TORYO source position marks the end of the game in the record, so replay and
			// saving see a finished game.
			MOVE tmpmove = new MOVE();
			tmpmove.ResetVal();
			tmpmove.nSrcPos	=	MLayer.SS_TORYO;
			app.m_Layer.SS_PlayMove( ref tmpmove );
			CancelPickKoma();		
			SetStatus( GS_REPLAY );
		}
		break;
		} // end switch
		enableUserAction(true);
	}
	/// <summary>
	/// Carries out the confirmed action for the stored kind, such as saving, resigning, a new game,
	/// promotion, leaving edit mode, emptying the board, returning to the title, or saving,
	/// overwriting or deleting a record file.
	/// </summary>
	public void KeyPressMsg_YES()
	{
		enableUserAction(false);
		HideObject(messageBox);
		switch(m_nMsgKind)
		{
		case MSG_SAVE :
			SetStatus( GS_KIFU_SAVE );
			break;
		case MSG_TORYO :
			SetMsg(MSG_TORYO_LOSE, true);
			break;
		case MSG_NEW :
			SetStatus( GS_SETTING );
            gotoSetting();
			break;
		case MSG_NARU :
			// Rebuilds the pending move from the held piece's square to the cursor with nNaru = 8
			// and plays it, after the promotion effect when animations are on.
			MOVE move = new MOVE();
			move.nSrcPos = (short)MakePos(m_nPickPosX, m_nPickPosY);
			move.nDstPos = (short)MakePos(m_nCurX, m_nCurY);
			move.nSrcKind = (short)m_nPickKoma;
			move.nNaru = 8;        // 成るか成らないか
			if (app.m_bAnim)
				StartCoroutine(NaruAnimation(true, move));
			else
				ProcHumMove( ref move);
			break;
		case MSG_TEBAN :
			int nReturn;
			// Leaving edit mode with 0 starts play with the human on the lower side (down 0, up
			// 1). The layer's error codes are -1 for check, -3 for two pawns in a file, and
			// anything else for an illegal position.
			nReturn = app.m_Layer.SS_ExitEditBoard();
			if( nReturn == 0 )
			{
				// 棋譜状態に初期化する
				PLAY_SETTING setting = new PLAY_SETTING();
				setting.nTeaiHatu	=	0;
				setting.nDownPlayer	=	0;
				setting.nUpPlayer	=	1;
				setting.nComLevel	=	255;	// mata
				app.m_Layer.SS_SetPlayInfo( ref setting, false, true);
				OnReplay();
			}
			else
			{
				switch( nReturn ) {
					case -1:
						SetMsg( MSG_BEE_OTE, true);	// 王手です
					break;
					case -3:
						SetMsg( MSG_BEE_NIHU, true);	// 二歩です
					break;
					default:
						SetMsg( MSG_BEE_BOARD, true);	// 不正局面です
					break;
				}
			}
			break;
		case MSG_BAKO :
			app.m_Layer.SS_OnEditBoard( 1 );
			CancelPickKoma();
			break;
		case MSG_TITLE :
			SetStatus( GS_TITLE );
            gotoTitle();
			break;
		case MSG_TERMINATE :
			EndApply();
			break;
        case MSG_KIFUSAVE:
			// The file name is the default title followed by the time text, both set in
			// setDefaultValueForKifuSave when the dialog opened.
			app.m_lastKifuName	=kifuSaveTitle + kifuSaveDate;
			m_viewGame_OnSave();
            break;
		case MSG_SAVE_CONFIRM :
            
            // Overwrites the selected slot's file, "mshogi<slot>.dat", and updates that row's
            // labels only if the layer reports success.
            string filename = "mshogi" + selectedItem + ".dat";

		    string gameTitle = GetKifuTitleName();
		    string currentTime = DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss");
		    if (app.m_Layer.SS_SaveKifu(filename, gameTitle, currentTime))
		    {
		        saveItems.transform.GetChild(selectedItem).gameObject.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = gameTitle;
		        saveItems.transform.GetChild(selectedItem).gameObject.transform.GetChild(2).gameObject.GetComponent<UILabel>().text = currentTime;
		    }
			break;
		case MSG_DEL_CONFIRM :

		    // Deletes the slot's file if it still exists and blanks that row's title and date
		    // labels.
		    filename = "mshogi" + selectedItem + ".dat";

		    string path = Application.persistentDataPath + "/" + filename;
		    if (File.Exists(path))
		    {
		        File.Delete(path);
		        GameObject selectedObj = saveItems.transform.GetChild(selectedItem).gameObject;
		        selectedObj.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = string.Empty;
		        selectedObj.transform.GetChild(2).gameObject.GetComponent<UILabel>().text = string.Empty;
		    }
			break;

		} // end switch
		enableUserAction(true);
	}

	/// <summary>
	/// Handles the second choice: promotion is declined with nNaru = 0, or edit mode is left with
	/// the human on the upper side (down 1, up 0). It reports the same error codes as
	/// KeyPressMsg_YES.
	/// </summary>
	public void KeyPressMsg_NO()
	{
		enableUserAction(false);
		HideObject(messageBox);
		
		switch( m_nMsgKind )
		{
		case MSG_NARU :		// not
			MOVE move = new MOVE();
			move.nSrcPos = (short)MakePos(m_nPickPosX, m_nPickPosY);
			move.nDstPos = (short)MakePos(m_nCurX, m_nCurY);
			move.nSrcKind = (short)m_nPickKoma;
			move.nNaru = 0;        
			ProcHumMove( ref move);
			break;
		case MSG_TEBAN :
			int nReturn;
			nReturn = app.m_Layer.SS_ExitEditBoard();
			if( nReturn == 0 )
			{
				// 棋譜状態に初期化する
				PLAY_SETTING setting = new PLAY_SETTING();
				setting.nTeaiHatu	=	0;
				setting.nDownPlayer	=	1;
				setting.nUpPlayer	=	0;
				setting.nComLevel	=	255;	// mata
				app.m_Layer.SS_SetPlayInfo( ref setting, false, true);
				OnReplay();
			}
			else
			{
				switch( nReturn ) {
					case -1:
						SetMsg( MSG_BEE_OTE, true);	// 王手です
					break;
					case -3:
						SetMsg( MSG_BEE_NIHU, true);	// 二歩です
					break;
					default:
						SetMsg( MSG_BEE_BOARD, true);	// 不正局面です
					break;
				}
			}
			break;
		} // end switch
		enableUserAction(true);
	}
	/**
	 * 将棋駒部分を初期化する。
	 */
	private void MakeKoma()
	{
		// 将棋盤

		komas = new GameObject[9, 9];
		upKomas = new GameObject[7];
		downKomas = new GameObject[7];

		// Cell (x, y), counted from zero, is named "(x+1)(y+1)" and placed at X = -443 + 111.2x.
		// Cell (2, 4) is "35" at (-220.6, -116), and it is stored as komas[4, 2].
		for (int y = 0; y < 9; y++)
		{
			for (int x = 0; x < 9; x++)
			{
				GameObject obj = NGUITools.AddChild(boardObj, komaPrefabObj);
				obj.GetComponent<UITexture>().mainTexture = imgTrans;
				obj.transform.localPosition = new Vector3(-443f + x * 111.2f, komaYPos[y], 0);
				obj.transform.localScale = Vector3.one;
				obj.name = (x + 1).ToString() + (y + 1).ToString();
        		obj.SetActive(true);
        		obj.GetComponent<KomaObject>().KomaType = KomaObject.BoardType.Board;
				komas[y,x] = obj;
			}
		}

		// down dai
		for (int x = 0; x < 7; x++)
		{
			// Seven stand slots per side named "1" to "7", spaced 132 units apart from X = -407.
			// The lower row sits at Y = -828.3 and the upper row at 593.3.
			GameObject obj = NGUITools.AddChild(downDaiObj, komaDownObj);
			obj.GetComponent<UITexture>().mainTexture = imgTrans;
			obj.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
			obj.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
			obj.transform.localPosition = new Vector3(-407f + x * 132f, -828.3f, 0);
			obj.transform.localScale = Vector3.one;
			obj.name = (x+1).ToString();
        	obj.SetActive(true);
        	obj.GetComponent<KomaObject>().KomaType = KomaObject.BoardType.Down;
			downKomas[x] = obj;
		}

		// up dai
		for (int x = 0; x < 7; x++)
		{
			GameObject obj = NGUITools.AddChild(upDaiObj, komaUpObj);
			obj.GetComponent<UITexture>().mainTexture = imgTrans;
			obj.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
			obj.transform.GetChild(1).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
			obj.transform.localPosition = new Vector3(-407f + x * 132f, 593.3f, 0);
			obj.transform.localScale = Vector3.one;
			obj.name = (x+1).ToString();
        	obj.SetActive(true);
        	obj.GetComponent<KomaObject>().KomaType = KomaObject.BoardType.Up;
			upKomas[x] = obj;
		}
	}
	#region Animations
	/// <summary>
	/// Plays frames 01 to 09 once, then cycles until the layer's thinking flag turns true, and then
	/// hides thinkObj. FixedUpdate waits for that hide before handling the move.
	/// </summary>
	private IEnumerator ThinkingAnimation()
	{
		thinkObj.SetActive(true);
		for (int i = 1; i <= 9; i++)
		{
			thinkObj.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Images/thinking_0" + i.ToString());
			yield return new WaitForSeconds(0.08f);
		}

		// idx starts at 1 and each frame loads idx+1, so the loop shows frames 02 to 09 and then
		// 01, and repeats.
		int idx = 1;
		while(!app.m_Layer.m_fIsThinking)
		{
			thinkObj.GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Images/thinking_0" + (idx + 1).ToString());
			idx = (idx + 1) % 9;
			yield return new WaitForSeconds(0.08f);
		}
		thinkObj.SetActive(false);
	}
	/// <summary>
	/// Plays the promotion effect on the move's destination with touch blocked. It then passes the
	/// move on: bPlayer sends it to ProcHumMove and otherwise ProcComMove runs it with the stored
	/// m_nResult.
	/// </summary>
	public IEnumerator NaruAnimation(bool bPlayer, MOVE move)
	{
		blockTouch = true;
		SoundManager.Instance.playNaruSE();

		int x = move.nDstPos % 16;
		int y = move.nDstPos / 16;

		// On a turned board, the coordinates are mirrored only when the lower side is moving, and
		// the upright frames go to the upper side; otherwise the upright frames go to the lower
		// side. The other side gets the b frames turned 180 degrees.
		int nTurn = MLayer.SS_DOWN;
		if (isRotated())
		{
			if (app.m_Layer.m_nTurn == nTurn)
			{
				x = 10 - x;
				y = 10 - y;
			}
			nTurn = MLayer.SS_UP;
		}
			

		GameObject dstKoma = boardObj.transform.Find(x.ToString() + y.ToString()).gameObject;
		naruAniObj.transform.localPosition = new Vector3(dstKoma.transform.localPosition.x, dstKoma.transform.localPosition.y + 87.2f, 0);
		naruAniObj.SetActive(true);
		if(app.m_Layer.m_nTurn == nTurn)
		{
			naruAniObj.transform.localRotation = Quaternion.Euler(0, 0, 0);
			for ( int i = 0; i < 9; i++)
			{
				naruAniObj.GetComponent<UITexture>().mainTexture = effect_2_a_Tex[i];
				yield return new WaitForSeconds(0.05f);
			}	
		}
		else
		{
			naruAniObj.transform.localRotation = Quaternion.Euler(0, 0, 180);
			for ( int i = 0; i < 9; i++)
			{
				naruAniObj.GetComponent<UITexture>().mainTexture = effect_2_b_Tex[i];
				yield return new WaitForSeconds(0.05f);
			}				
		}
		naruAniObj.SetActive(false);
		blockTouch = false;
		if(bPlayer)
			ProcHumMove(ref move);
		else 
			ProcComMove(ref move, m_nResult);
	}
	/// <summary>
	/// Waits for a running check effect to end, then plays the 32-frame win or loss effect. It then
	/// calls SetMsg again with the effect disabled so the result banner follows.
	/// </summary>
	private IEnumerator WinLoseAnimation(bool bWin, byte nMsgKind)
	{
		blockTouch = true;
		while(wangshouAniObj.activeSelf)
		{
			yield return new WaitForSeconds(0.1f);
		}
		SoundManager.Instance.playTsumiSE();
		winAniObj.SetActive(true);
		if(bWin)
		{
		    for (int i = 0; i < 32; i++)
		    {
		        winAniObj.GetComponent<UITexture>().mainTexture = effect_4_a_Tex[i];
		        yield return new WaitForSeconds(0.07f);
		    }
		}
		else
		{
		    for (int i = 0; i < 32; i++)
		    {
		        winAniObj.GetComponent<UITexture>().mainTexture = effect_4_b_Tex[i];
		        yield return new WaitForSeconds(0.07f);
		    }
			
		}
		winAniObj.SetActive(false);
		blockTouch = false;
		SetMsg(nMsgKind, false);
		// Someone wins
	}
	/// <summary>
	/// Plays the check effect on its own, with the same side choice as ProcKomaAnimation but 80 ms
	/// frames.
	/// </summary>
	private IEnumerator WangShouAnimation()
	{
		blockTouch = true;
		DrawMainBoard();
		SoundManager.Instance.playOuteSE();
		int nTurn = MLayer.SS_UP;
		if (isRotated())
		{
			nTurn = MLayer.SS_DOWN;
		}

		bool bPlayer = false;
		if (app.m_Layer.m_nTurn == nTurn)
		{
			bPlayer = true;
		}

		wangshouAniObj.SetActive(true);
		if (bPlayer)
		{
		    for (int i = 0; i < 13; i++)
		    {
		        wangshouAniObj.GetComponent<UITexture>().mainTexture = effect_3_a_Tex[i];
		        yield return new WaitForSeconds(0.08f);
		    }
		}
		else
		{
		    for (int i = 0; i < 13; i++)
		    {
		        wangshouAniObj.GetComponent<UITexture>().mainTexture = effect_3_b_Tex[i];
		        yield return new WaitForSeconds(0.08f);
		    }			
		}
		wangshouAniObj.SetActive(false);
		blockTouch = false;	
	}
	#endregion
	/// <summary>
	/// Reloads every piece texture from style set 1 or 2 according to the app's piece-letter
	/// option. DrawMainBoard calls it on each redraw, so a changed option takes effect immediately.
	/// </summary>
	public void LoadImg_Koma()
	{
		if(imgKoma == null)
			imgKoma = new Texture[2,16];
		
		int type = 0;
		if(app.m_bTwoAlphabetKoma)
			type = 1;
		else
			type = 2;

			imgKoma[0, 0] = Resources.Load<Texture>("Koma/" + type + "k8-");
			imgKoma[0, 1] = Resources.Load<Texture>("Koma/" + type + "k1");
			imgKoma[0, 2] = Resources.Load<Texture>("Koma/" + type + "k2");
			imgKoma[0, 3] = Resources.Load<Texture>("Koma/" + type + "k3");
			imgKoma[0, 4] = Resources.Load<Texture>("Koma/" + type + "k4");
			imgKoma[0, 5] = Resources.Load<Texture>("Koma/" + type + "k5");
			imgKoma[0, 6] = Resources.Load<Texture>("Koma/" + type + "k6");
			imgKoma[0, 7] = Resources.Load<Texture>("Koma/" + type + "k7");
			imgKoma[0, 8] = Resources.Load<Texture>("Koma/" + type + "k8");
			imgKoma[0, 9] = Resources.Load<Texture>("Koma/" + type + "k9");
			imgKoma[0,10] = Resources.Load<Texture>("Koma/" + type + "k10");
			imgKoma[0,11] = Resources.Load<Texture>("Koma/" + type + "k11");
			imgKoma[0,12] = Resources.Load<Texture>("Koma/" + type + "k12");
			// Slot 13 is null on both sides, so Draw_Koma returns without drawing for kind 13.
			imgKoma[0,13] = null;
			imgKoma[0,14] = Resources.Load<Texture>("Koma/" + type + "k14");
			imgKoma[0,15] = Resources.Load<Texture>("Koma/" + type + "k15");
			imgKoma[1, 0] = Resources.Load<Texture>("Koma/" + type + "k88-");
			imgKoma[1, 1] = Resources.Load<Texture>("Koma/" + type + "k81");
			imgKoma[1, 2] = Resources.Load<Texture>("Koma/" + type + "k82");
			imgKoma[1, 3] = Resources.Load<Texture>("Koma/" + type + "k83");
			imgKoma[1, 4] = Resources.Load<Texture>("Koma/" + type + "k84");
			imgKoma[1, 5] = Resources.Load<Texture>("Koma/" + type + "k85");
			imgKoma[1, 6] = Resources.Load<Texture>("Koma/" + type + "k86");
			imgKoma[1, 7] = Resources.Load<Texture>("Koma/" + type + "k87");
			imgKoma[1, 8] = Resources.Load<Texture>("Koma/" + type + "k88");
			imgKoma[1, 9] = Resources.Load<Texture>("Koma/" + type + "k89");
			imgKoma[1,10] = Resources.Load<Texture>("Koma/" + type + "k90");
			imgKoma[1,11] = Resources.Load<Texture>("Koma/" + type + "k91");
			imgKoma[1,12] = Resources.Load<Texture>("Koma/" + type + "k92");
			imgKoma[1,13] = null;
			imgKoma[1,14] = Resources.Load<Texture>("Koma/" + type + "k94");
			imgKoma[1,15] = Resources.Load<Texture>("Koma/" + type + "k95");
	}
	/// <summary>
	/// Count textures for 2 to 18 pieces; 0 and 1 stay null because Draw_Dai shows no number for a
	/// single piece.
	/// </summary>
	public void LoadImg_KomaNum()
	{
		if(imgpKomaNum == null )
			imgpKomaNum = new Texture[19];
		imgpKomaNum[0] = null;
		imgpKomaNum[1] = null;
		imgpKomaNum[2] = Resources.Load<Texture>("Koma/komaNum_02");
		imgpKomaNum[3] = Resources.Load<Texture>("Koma/komaNum_03");
		imgpKomaNum[4] = Resources.Load<Texture>("Koma/komaNum_04");
		imgpKomaNum[5] = Resources.Load<Texture>("Koma/komaNum_05");
		imgpKomaNum[6] = Resources.Load<Texture>("Koma/komaNum_06");
		imgpKomaNum[7] = Resources.Load<Texture>("Koma/komaNum_07");
		imgpKomaNum[8] = Resources.Load<Texture>("Koma/komaNum_08");
		imgpKomaNum[9] = Resources.Load<Texture>("Koma/komaNum_09");
		imgpKomaNum[10] = Resources.Load<Texture>("Koma/komaNum_10");
		imgpKomaNum[11] = Resources.Load<Texture>("Koma/komaNum_11");
		imgpKomaNum[12] = Resources.Load<Texture>("Koma/komaNum_12");
		imgpKomaNum[13] = Resources.Load<Texture>("Koma/komaNum_13");
		imgpKomaNum[14] = Resources.Load<Texture>("Koma/komaNum_14");
		imgpKomaNum[15] = Resources.Load<Texture>("Koma/komaNum_15");
		imgpKomaNum[16] = Resources.Load<Texture>("Koma/komaNum_16");
		imgpKomaNum[17] = Resources.Load<Texture>("Koma/komaNum_17");
		imgpKomaNum[18] = Resources.Load<Texture>("Koma/komaNum_18");
	}
	public bool isGamePlay()
	{
		if( m_nGS == GS_PLAY )
			return true;
		return false;
	}
	public bool isGameReplay()
	{
		if(m_nGS == GS_REPLAY )
			return true;
		return false;
	}	
	/// <summary>
	/// Ignored on the computer's turn. It zooms out and opens the menu with the items for play or
	/// replay.
	/// </summary>
	public void OnMenu()
	{
		if(isComPlayer())
			return;
		
		enableUserAction(false);
		zoomOut();
		menuBox.SetActive(true);

		if (isGamePlay() == true)
			OnMenu_Play();
		else if(isGameReplay())
			OnMenu_Replay();	

		enableUserAction(true);
	}	
	/// <summary>
	/// In play, menu items 1 to 5 are shown and 6 and 7 hidden.
	/// </summary>
	public void OnMenu_Play()
	{
        for (int i = 1; i <= 5; i++)
        {
            menuBox.transform.GetChild(i).gameObject.SetActive(true);
        }
        for (int i = 6; i <= 7; i++)
        {
            menuBox.transform.GetChild(i).gameObject.SetActive(false);
        }
    }
	/// <summary>
	/// In replay, items 1, 2, 5, 6 and 7 are shown and 3 and 4 hidden.
	/// </summary>
	public void OnMenu_Replay()// 棋譜再生
	{
        for (int i = 1; i <= 7; i++)
        {
            menuBox.transform.GetChild(i).gameObject.SetActive(true);
        }
        menuBox.transform.GetChild(3).gameObject.SetActive(false);
        menuBox.transform.GetChild(4).gameObject.SetActive(false);
    }
	/// <summary>
	/// Takes back a move when the human is to move and the engine is not thinking. It drops any
	/// held piece, undoes in the layer and trims the record at the new position. It then lets the
	/// computer move if it is now its turn, and redraws.
	/// </summary>
	public void OnMata()
	{
		if(isComPlayer())
			return;
		if(app.m_Layer.m_fIsThinking)
			return;

        enableUserAction( false );
        if( m_nPickKoma != 0 )
			CancelPickKoma();
		zoomOut();
		app.m_Layer.SS_Mata();
		SetLastMoveView();
		DeleteKifuList( -1 );
		app.m_Layer.SS_GetBoard(ref m_nBoard, ref m_nUpDai, ref m_nDownDai);
		StartThink();
        DrawMainBoard();
        enableUserAction( true );
	}
	/// <summary>
	/// Ignored on the computer's turn; otherwise it drops any held piece and asks for confirmation
	/// before resigning.
	/// </summary>
	public void OnToryo()
	{
		if(isComPlayer())
			return;

		enableUserAction(false);
		if ( m_nPickKoma != 0)
			CancelPickKoma();
		zoomOut();
		SetMsg( MSG_TORYO, true );	// 投了しますか？
		enableUserAction(true);
	}
	public void CloseAfxMenu()
	{
		enableUserAction(false);
		HideObject(menuBox);
    }
    public void OnNewGame()
    {
        enableUserAction( false );
        SetMsg( MSG_NEW, true );
    }
    public void OnExit()
    {
        enableUserAction( false );
        SetMsg( MSG_TITLE, true );
    }
    /// <summary>
    /// Shows the menu panel, hides this screen and then shows an interstitial ad.
    /// </summary>
    private void gotoTitle()
    {
        Release();
        MenuPanel.SetActive(true);
        HideObject(this.gameObject);
        // Show Admob
        MobileAdmobAds.Instance.ShowInterstitial();
    }
    /// <summary>
    /// Saves only while the app's kifu count is below KIFU_SAVE_LIMIT; otherwise it shows a notice
    /// with dialog kind 0, which no handler acts on.
    /// </summary>
    public void OnSave()
    {
        if (app.m_nKifuCount < GinseiShogiApplication.KIFU_SAVE_LIMIT)
        {
            OnKifuSave();
        }
        else
        {
            m_nMsgKind = 0;
            Msg_OK("保存できる棋譜ファイルは\n１００までなので保存できません。");
        }
    }
    /// <summary>
    /// The kind is set before the dialog so that yes goes to the MSG_KIFUSAVE branch; the default
    /// title and time are filled in at the same moment.
    /// </summary>
    public void OnKifuSave()
    {
        m_nMsgKind = MSG_KIFUSAVE;
        Msg_YES_NO("対局保存");
        
        setDefaultValueForKifuSave();
    }

    private void setDefaultValueForKifuSave()
    {
        kifuSaveTitle = "MyGame";
        kifuSaveDate = DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss");
    }
    private string kifuSaveTitle, kifuSaveDate;
    public void Release()
    {
        
    }
    private void gotoSetting()
    {
        Release();
        NewGamePanel.SetActive(true);
        HideObject(this.gameObject);
    }
    public void OnOption()
    {
		enableUserAction(false);
        gotoOption();
    }
    private void gotoOption()
    {
        ShowObject(OptionPanel);
    }
	public void OnFirst()
	{
		enableUserAction(false);
		OnController( GamePlayManager.STEP_FIRST );
		enableUserAction(true);
	}
	public void OnPrev()
	{
		enableUserAction(false);
		OnController( GamePlayManager.STEP_ONEBACK );
		enableUserAction(true);
	}
	public void OnNext()
	{
		enableUserAction(false);
		OnController( GamePlayManager.STEP_ONEFORWARD );
		enableUserAction(true);
	}
	public void OnLast()
	{
		enableUserAction(false);
		OnController( GamePlayManager.STEP_LAST );
		enableUserAction(true);
	}
	/// <summary>
	/// Moves the replay position through the layer and stays within the record's bounds. With 7
	/// moves played, ten back goes to the start; with 30 moves and position 25, ten forward goes to
	/// the end. Each step that moves refreshes the mark, the board copy and the display.
	/// </summary>
	public void OnController( int nStep )
	{
		int nCp	=	app.m_Layer.SS_GetCurrentPos();
		int nKifuSize	=	app.m_Layer.SS_GetKifuSize();
		switch( nStep )
		{
		case GamePlayManager.STEP_FIRST:
			app.m_Layer.SS_Replay_Rel( MLayer.SS_REPLAY_START );
			break;
		case GamePlayManager.STEP_TENBACK:
			if( nCp < 1)
				return;
			if( nCp < 10 )
				app.m_Layer.SS_Replay_Rel( MLayer.SS_REPLAY_START );
			else
				app.m_Layer.SS_Replay_Rel( -10 );
			break;
		case GamePlayManager.STEP_ONEBACK:
			if( nCp < 1)
				return;
			app.m_Layer.SS_Replay_Rel(  -1 );
			break;
		case GamePlayManager.STEP_ONEFORWARD:
			if( nCp >= nKifuSize )
				return;
			app.m_Layer.SS_Replay_Rel( 1 );
			break;
		case GamePlayManager.STEP_TENFORWARD :	
			if( nCp >= nKifuSize )
				return;
			if( nKifuSize - nCp < 10 )
				app.m_Layer.SS_Replay_Rel( MLayer.SS_REPLAY_END );
			else
				app.m_Layer.SS_Replay_Rel( 10 );
			break;
		case GamePlayManager.STEP_LAST :		
			if( nKifuSize < 1 )
				return;
			app.m_Layer.SS_Replay_Rel( MLayer.SS_REPLAY_END );
			break;
		}
		
		SetLastMoveView();
		app.m_Layer.SS_GetBoard(ref m_nBoard, ref m_nUpDai, ref m_nDownDai);
		DrawMainBoard();
	}
	/// <summary>
	/// Saves under app.m_lastKifuName, then raises the app's count and list name whether or not the
	/// save succeeded.
	/// </summary>
	public void m_viewGame_OnSave()
	{
		ProcKifuSave();
		app.m_nKifuCount++;
		app.updateKifuListName(app.m_nKifuCount);
	}
	public void OnMenuSave()
	{
		enableUserAction(false);
		ShowObject(SavePanel);
		RefreshKifuList();
	}


	/// <summary>
	/// Highlights the tapped row alone and takes the slot number from the row's name. Row names
	/// must therefore be integers matching their child index, because the other handlers use the
	/// number as a child index.
	/// </summary>
	public void OnSaveItemClicked(GameObject itemObj)
	{
		for (int i = 0; i < saveItems.transform.childCount; i++)
		{
			saveItems.transform.GetChild(i).gameObject.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = imgTrans;
		}
		itemObj.transform.GetChild(0).gameObject.GetComponent<UITexture>().mainTexture = Resources.Load("Images/kifu_light") as Texture;
		selectedItem = int.Parse(itemObj.name);
	}

    /// <summary>
    /// Selected save slot, -1 while none is chosen; the save and delete buttons do nothing at -1.
    /// </summary>
    private int selectedItem = -1;

    /// <summary>
    /// Saves straight into an empty slot. An occupied slot opens MSG_SAVE_CONFIRM, whose yes answer
    /// overwrites it. The save buttons are disabled while this runs.
    /// </summary>
    public void onSaveBtnClicked()
    {
        if (selectedItem == -1)
            return;

        enableUserActionForSave(false);

		string filename = "mshogi" + selectedItem + ".dat";

		string gameTitle = GetKifuTitleName();
		string currentTime = DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss");

		string path = Application.persistentDataPath + "/" + filename;
		if (File.Exists(path))
		{
			SetMsg(MSG_SAVE_CONFIRM);
            enableUserActionForSave(true);
			return;
		}

		if (app.m_Layer.SS_SaveKifu(filename, gameTitle, currentTime))
		{
		    saveItems.transform.GetChild(selectedItem).gameObject.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = gameTitle;
		    saveItems.transform.GetChild(selectedItem).gameObject.transform.GetChild(2).gameObject.GetComponent<UILabel>().text = currentTime;
		}
        enableUserActionForSave(true);
    }

    private void enableUserActionForSave(bool bEnable)
    {
        for (int i = 0; i < saveBtns.Length; i++)
        {
            saveBtns[i].GetComponent<BoxCollider>().enabled = bEnable;
        }
    }
    /// <summary>
    /// Builds the title from the game kind, the level shown as m_nLevel + 1, and the handicap,
    /// which indexes the six names by m_nHandi.
    /// </summary>
    private string GetKifuTitleName()
    {
        string[] games = new string[] { "平手", "香落", "角落", "飛車落", "飛車香落", "二枚落" };
		string gameTitle = string.Empty;
		if (app.m_nGameKind == 0)
		{
			gameTitle = "人間対人間 " + games[app.m_nHandi];
		}
		else
		{
			gameTitle = "人間対CPU(レベル" + (app.m_nLevel + 1) + "） " + games[app.m_nHandi];
		}
        return gameTitle;
    }

    /// <summary>
    /// Fills the title and date labels of slots 0 to 7 from each existing file's serialized
    /// GameData; rows with no file keep their current text.
    /// </summary>
    public void RefreshKifuList()
    {
        string filename;
        string path;
        FileStream stream;
        BinaryFormatter formatter;
        MLayer.GameData loadData;
        GameObject itemObj;
        for (int i = 0; i < PAGE_KIFUS; i++)
        {
            filename = "mshogi" + i + ".dat";
            path = Application.persistentDataPath + "/" + filename;
            if (File.Exists(path))
            {
                stream = File.OpenRead(path);
                formatter = new BinaryFormatter();
                loadData = (MLayer.GameData)formatter.Deserialize(stream);
                stream.Close();
                itemObj = saveItems.transform.GetChild(i).gameObject;
                itemObj.transform.GetChild(1).gameObject.GetComponent<UILabel>().text = loadData.title;
                itemObj.transform.GetChild(2).gameObject.GetComponent<UILabel>().text = loadData.date;
            }
        }
    }
    /// <summary>
    /// Opens the delete confirmation only when the selected slot has a file.
    /// </summary>
    public void onDeleteBtnClicked()
    {
        if (selectedItem == -1)
            return;

        enableUserActionForSave(false);

        string filename = "mshogi" + selectedItem + ".dat";
        string path = Application.persistentDataPath + "/" + filename;
        if (File.Exists(path))
        {
            SetMsg( MSG_DEL_CONFIRM );
        }
        enableUserActionForSave(true);
    }
	/// <summary>
	/// Saves the current record under app.m_lastKifuName with a fixed title and placeholder date,
	/// returning the layer's result.
	/// </summary>
	public bool ProcKifuSave()
	{                                                
		if( !app.m_Layer.SS_SaveKifu(app.m_lastKifuName, "MyGame", "----/--/-- --:--:--") )
			return false;
		return true;
	}
	/// <summary>
	/// Loads app.m_readKifuName with the app's game kind, first player and level + 1. A return of 0
	/// fails, 1 sets kind 0 (resume as a game), and 2 sets kind 1 (replay) and redraws. Any other
	/// value keeps the previous kind but still succeeds.
	/// </summary>
	public bool ProcKifuRead()
	{
		int nReturn;
		m_KifuFileName = app.m_readKifuName;

		nReturn = app.m_Layer.SS_ReadKifu(m_KifuFileName,
                                    app.m_nGameKind,
                                    app.m_nFirstPlayer,
                                    app.m_nLevel+1);
		
		if( nReturn == 0 )
		{
			// 指し手に間違いがある
			return false;
		}
		if( nReturn == 1 )
		{
			m_nKifuKind = 0;
		}
		else if( nReturn == 2 )
		{
			m_nKifuKind = 1;
			CancelPickKoma();
			SetLastMoveView();
		}
		m_nCurX = 5;
		m_nCurY = 9;
		return true;
	}

	/// <summary>
	/// In play, header buttons 0 to 2 are shown; in replay, 0 and 3 to 6 are shown.
	/// </summary>
	public void RefreshToolbarBtn_Play()
	{
		GameObject obj = transform.Find("Header").gameObject;
		obj.transform.GetChild(0).gameObject.SetActive(true);
		obj.transform.GetChild(1).gameObject.SetActive(true);
		obj.transform.GetChild(2).gameObject.SetActive(true);
		obj.transform.GetChild(3).gameObject.SetActive(false);
		obj.transform.GetChild(4).gameObject.SetActive(false);
		obj.transform.GetChild(5).gameObject.SetActive(false);
		obj.transform.GetChild(6).gameObject.SetActive(false);
	}
	public void RefreshToolbarBtn_Replay()
	{
		GameObject obj = transform.Find("Header").gameObject;
		obj.transform.GetChild(0).gameObject.SetActive(true);
		obj.transform.GetChild(1).gameObject.SetActive(false);
		obj.transform.GetChild(2).gameObject.SetActive(false);
		obj.transform.GetChild(3).gameObject.SetActive(true);
		obj.transform.GetChild(4).gameObject.SetActive(true);
		obj.transform.GetChild(5).gameObject.SetActive(true);
		obj.transform.GetChild(6).gameObject.SetActive(true);
	}
	public void HideToolbarBtn()
	{
		GameObject obj = transform.Find("ZoomView/SubBack/Header").gameObject;
		obj.transform.GetChild(0).gameObject.SetActive(false);
		obj.transform.GetChild(1).gameObject.SetActive(false);
		obj.transform.GetChild(2).gameObject.SetActive(false);
		obj.transform.GetChild(3).gameObject.SetActive(false);
		obj.transform.GetChild(4).gameObject.SetActive(false);
		obj.transform.GetChild(5).gameObject.SetActive(false);
		obj.transform.GetChild(6).gameObject.SetActive(false);
	}
	public void RefreshToolbarBtn()
	{
		if(isGamePlay())
			RefreshToolbarBtn_Play();
		else if(isGameReplay())
			RefreshToolbarBtn_Replay();
		else
			HideToolbarBtn();
	}
	/// <summary>
	/// Starts a 0.3 second tween of the board from scale 1 to 2 and moves the view toward the given
	/// cell while it grows. Nothing happens when the view is already zoomed.
	/// </summary>
	public void zoomIn(int x = -1, int y = -1, float stoneSizeX = -1, float stoneSizeY = -1)
	{
		if (isZoomed() == true)
			return;

		GameObject zoomObj = this.transform.Find("ZoomView/SubBack").gameObject;
		if (m_bZoom == false || zoomObj.transform.localScale.x == 1)
		{
			zoomObj.GetComponent<TweenScale>().from = new Vector3(1,1,1);
			zoomObj.GetComponent<TweenScale>().to = new Vector3(2,2,2);
			zoomObj.GetComponent<TweenScale>().duration = 0.3f;
			zoomObj.GetComponent<TweenScale>().ResetToBeginning();
			zoomObj.GetComponent<TweenScale>().PlayForward();
			m_bZoom = true;

			StartCoroutine(FocusStoneZoomIn(x, y, stoneSizeX, stoneSizeY));

		}
	}
	/// <summary>
	/// Computes the shift that keeps the chosen cell in view at double scale. With a cell size of
	/// 100, cell (8, 6) gives deltaX = 400 and deltaY = 200, column 5 gives deltaX = 0, and column
	/// 2 gives -400.
	/// </summary>
	private IEnumerator FocusStoneZoomIn(int x = -1, int y = -1, float stoneSizeX = -1, float stoneSizeY = -1)
	{
		GameObject CurrentBoardObj = transform.Find("ZoomView").gameObject;
		GameObject board = transform.Find("ZoomView/SubBack").gameObject;
		// 盤が2倍に広がった分、もう一度左下に広げる。
		// ex) 8, 5にポジションがあったなら、8 * stone.x, 5 * stone.y のポジションを0,0にしてやる
		float deltaX = stoneSizeX;
		float deltaY = stoneSizeY;
		if(x == 5)
		{
			deltaX = 0;
			deltaY = deltaY * (y - 4);
		}
		else if (x > 5)
		{
			deltaX = deltaX * (x - 4);
			deltaY = deltaY * (y - 4);
		}
		else
		{
			deltaX = deltaX * (x - 6);
			deltaY = deltaY * (y - 4);
		}

		// The shift grows in step with the tween, from 0 at scale 1 to the full delta at scale 2,
		// and the exact end values are set after the loop.
		while (board.transform.localScale.x < 2)
		{
			float scaleDelta = board.transform.localScale.x - 1;
			CurrentBoardObj.transform.localPosition = BoardPanelPosition + new Vector3( -1 *deltaX * scaleDelta, deltaY * scaleDelta, 0f);
			CurrentBoardObj.GetComponent<UIPanel>().clipOffset = BoardPanelOffset + new Vector2(deltaX * scaleDelta, -1 * deltaY * scaleDelta);
			yield return new WaitForSeconds(0.001f);
		}
		CurrentBoardObj.transform.localPosition = BoardPanelPosition + new Vector3( -1 *deltaX, deltaY, 0f);
		CurrentBoardObj.GetComponent<UIPanel>().clipOffset = BoardPanelOffset + new Vector2(deltaX, -1 * deltaY);
	}
	/// <summary>
	/// Tweens the board back from scale 2 to 1 over 0.3 seconds and slides the view back to its
	/// baseline. It is called before dialogs and menus so they open on the whole board.
	/// </summary>
	public void zoomOut()
	{
		if (!isZoomed())
			return;
		GameObject CurrentBoardObj = transform.Find("ZoomView").gameObject;
		GameObject zoomObj = transform.Find("ZoomView/SubBack").gameObject;

		if (m_bZoom == true || zoomObj.transform.localScale.x == 2)
		{	
			zoomObj.GetComponent<TweenScale>().from = new Vector3(2,2,2);
			zoomObj.GetComponent<TweenScale>().to = new Vector3(1,1,1);
			zoomObj.GetComponent<TweenScale>().duration = 0.3f;
			zoomObj.GetComponent<TweenScale>().ResetToBeginning();
			zoomObj.GetComponent<TweenScale>().PlayForward();
			m_bZoom = false;

			StartCoroutine(FocusStoneZoomOut());

		}
	}
	/// <summary>
	/// Takes the current shift from the baseline and scales it down with the tween, from full at
	/// scale 2 to 0 at scale 1, then sets the baseline exactly.
	/// </summary>
	private IEnumerator FocusStoneZoomOut()
	{
		GameObject CurrentBoardObj = transform.Find("ZoomView").gameObject;
		GameObject board = transform.Find("ZoomView/SubBack").gameObject;
		Vector3 BoardPanelPositionDelta = CurrentBoardObj.transform.localPosition - BoardPanelPosition;
		Vector2 BoardPanelOffsetDelta = CurrentBoardObj.GetComponent<UIPanel>().clipOffset - BoardPanelOffset;
		while(board.transform.localScale.x > 1)
		{
			float scaleDelta = board.transform.localScale.x - 1;
			CurrentBoardObj.transform.localPosition = BoardPanelPosition + BoardPanelPositionDelta * scaleDelta;
			CurrentBoardObj.GetComponent<UIPanel>().clipOffset = BoardPanelOffset + BoardPanelOffsetDelta * scaleDelta;
			yield return new WaitForSeconds(0.001f);
		}
		CurrentBoardObj.transform.localPosition = BoardPanelPosition;
		CurrentBoardObj.GetComponent<UIPanel>().clipOffset = BoardPanelOffset;
	}
    public bool isZoomed()
    {
        return m_bZoom;
    }
	#region Zoom View Objects
	[Header("Zoom Objects")]
	private Vector3 BoardPanelPosition;
	private Vector2 BoardPanelOffset;
	#endregion

	#region Loaded Resources
	public Texture[] effect_1_Tex;

	public Texture[] effect_2_a_Tex;
	public Texture[] effect_2_b_Tex;

	public Texture[] effect_3_a_Tex;
	public Texture[] effect_3_b_Tex;

	public Texture[] effect_4_a_Tex;
	public Texture[] effect_4_b_Tex;
	#endregion
	/// <summary>
	/// Turns off every drag-scroll component in the scene so the board cannot be dragged during the
	/// move effect; EnableScrollView turns them all back on.
	/// </summary>
	public void DisableScrollView()
	{
		UIDragScrollView[] dragScrollViews = FindObjectsOfType<UIDragScrollView>();

		for (int i = 0; i < dragScrollViews.Length; i++)
		{
			dragScrollViews[i].enabled = false;
		}
	}
	public void EnableScrollView()
	{
		UIDragScrollView[] dragScrollViews = FindObjectsOfType<UIDragScrollView>();

		for (int i = 0; i < dragScrollViews.Length; i++)
		{
			dragScrollViews[i].enabled = true;
		}
	}

	/// <summary>
	/// True while an effect coroutine is running, set at its start and cleared at its end.
	/// </summary>
	public bool blockTouch;
	/// <summary>
	/// Set when a move gives check with animations on; ProcKomaAnimation plays the check effect and
	/// clears it.
	/// </summary>
	private bool bWangShouAni;
    /// <summary>
    /// Toggles the colliders of every header button, dialog buttons 2 to 4 and menu items 1 to 7
    /// together.
    /// </summary>
    private void enableUserAction(bool bEnable)
    {
        for (int i = 0; i < headerBtns.transform.childCount; i++)
        {
            headerBtns.transform.GetChild(i).gameObject.GetComponent<BoxCollider>().enabled = bEnable;
        }
        for (int i = 2; i < 5; i++)
        {
            messageBox.transform.GetChild(i).gameObject.GetComponent<BoxCollider>().enabled = bEnable;
        }
        for (int i = 0; i < 7; i++)
        {
            menuBox.transform.GetChild(i+1).gameObject.GetComponent<BoxCollider>().enabled = bEnable;
        }
    }
	/// <summary>
	/// Set to 1 by SetStatus on each state change.
	/// </summary>
	public int m_nLoading;
	#region setting for image loading

	private const byte IMGST_NONE = 0;
	private const byte IMGST_LOGO = 1;
	private const byte IMGST_TITLE = 2;
	private const byte IMGST_SETTING = 3;
	private const byte IMGST_OPTION = 4;
	private const byte IMGST_HELP = 5;
	private const byte IMGST_KIFU = 6;
	private const byte IMGST_PLAY = 7;

	private bool m_bZoom;
	#endregion

}
