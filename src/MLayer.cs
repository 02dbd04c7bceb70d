/*
 * Keeps the game as a start position plus a kifu of moves. GotoPos rebuilds the current board by
 * replaying the first n moves, and replay, undo, loading and repetition checks all go through it.
 * SS_PlayMove checks a move with SS_CheckMoveable, writes it at the current ply and cuts the kifu
 * there. The view reads the board through SS_GetBoard and SS_GetLastMove, which turn it 180
 * degrees when m_bRotated is set. Thinking runs on a new thread that calls back into m_GameView
 * and then sets m_fIsThinking.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using UnityEngine;

// The game layer under the play screen: board, rules, kifu, replay, save/load and the engine thread.
// Positions are x + (y << 4); bit 0x80 marks the UP side's pieces; hands are indexed by base kind 1..7.
public class MLayer
{
	public const int SS_DOWN = 0;
	public const int SS_UP = 1;
	public const int SS_STU_NONE = 0;
	public const int SS_STU_PLAY = 1;
	public const int SS_STU_REPLAY = 2;
	public const int SS_INIT_KIFU = 0;
	public const int SS_DEL_KIFU = 1;
	/// <summary>
	/// This is the kifu capacity. The public SS_CheckMoveable answers -5 once the current ply
	/// reaches it.
	/// </summary>
	public const int SS_KIFU_SIZE = 300;
	/// <summary>
	/// As nSrcPos, this value marks a resignation. SS_PlayMove then only marks the game ended and
	/// records nothing.
	/// </summary>
	public const short SS_TORYO = 254;
	/// <summary>
	/// SS_Replay_Rel takes these step values as go to the start and go to the end.
	/// </summary>
	public const int SS_REPLAY_START = -1000;
	public const int SS_REPLAY_END = 1000;

	[Serializable]
	public class GameData
	{
		public string title;
		public string date;
		public byte[] setting;		// nUpPlayer, nDownPlayer, nTeaiHatu, nComLevel
		public short[] board;		// start position
		public byte[] upDai;
		public byte[] downDai;
		public int turn;
		public short[] moves;		// 6 numbers a move, in MOVE field order
		public bool ended;
	}

	public GamePlayManager m_GameView;
	/// <summary>
	/// Set to false when thinking starts, and to true by the engine thread after it has called
	/// OnMoveFind.
	/// </summary>
	public bool m_fIsThinking;
	public bool m_fCheckEngine;
	public int m_nTurn;
	/// <summary>
	/// Set when nDownPlayer is 1. The view then sees the board turned 180 degrees and the hands
	/// swapped.
	/// </summary>
	public bool m_bRotated;
	public PLAY_SETTING m_PlaySetting = new PLAY_SETTING();
	public MOVE[] m_pKifu = new MOVE[SS_KIFU_SIZE];

	/// <summary>
	/// Indexed by x + (y &lt;&lt; 4). Only cells from 0x11 to 0x99 with x from 1 to 9 are squares,
	/// and the rest stay 0.
	/// </summary>
	private short[] m_nBoard = new short[256];
	private byte[] m_nUpDai = new byte[8];
	private byte[] m_nDownDai = new byte[8];
	private short[] m_nStartBoard = new short[256];
	private byte[] m_nStartUpDai = new byte[8];
	private byte[] m_nStartDownDai = new byte[8];
	private int m_nStartTurn;
	/// <summary>
	/// m_nCurPos counts the kifu moves played into m_nBoard and lies between 0 and m_nKifuSize
	/// during replay. m_nKifuSize is the kifu's length.
	/// </summary>
	private int m_nCurPos;
	private int m_nKifuSize;
	private bool m_bEnded;
	private int m_nStatus;

	// steps and slides seen from the DOWN side (row 1 ahead); the UP side uses them negated
	private static readonly int[][] s_nSteps = {
		new int[0], new int[] { -16 }, new int[0], new int[] { -33, -31 }, new int[] { -17, -16, -15, 15, 17 },
		new int[] { -17, -16, -15, -1, 1, 16 }, new int[0], new int[0], new int[] { -17, -16, -15, -1, 1, 15, 16, 17 },
		new int[] { -17, -16, -15, -1, 1, 16 }, new int[] { -17, -16, -15, -1, 1, 16 }, new int[] { -17, -16, -15, -1, 1, 16 },
		new int[] { -17, -16, -15, -1, 1, 16 }, new int[0], new int[] { -16, -1, 1, 16 }, new int[] { -17, -15, 15, 17 } };
	/// <summary>
	/// Both tables are indexed by kind 0 to 15. A step of -16 is one row toward row 1, and -33 is
	/// two rows ahead and one column left, so a DOWN kind 3 on 0x77 reaches 0x56 and 0x58. Kinds 14
	/// and 15 combine slides with steps.
	/// </summary>
	private static readonly int[][] s_nSlides = {
		new int[0], new int[0], new int[] { -16 }, new int[0], new int[0], new int[0], new int[] { -17, -15, 15, 17 },
		new int[] { -16, -1, 1, 16 }, new int[0], new int[0], new int[0], new int[0], new int[0], new int[0],
		new int[] { -17, -15, 15, 17 }, new int[] { -16, -1, 1, 16 } };

	public MLayer()
	{
		// Every kifu slot holds its own MOVE object, which SetMove overwrites in place. The layer
		// then starts at the handicap-0 start position, ply 0.
		for (int i = 0; i < SS_KIFU_SIZE; i++)
			m_pKifu[i] = new MOVE();
		ShogiEngine.m_nEngine = ShogiEngine.ConstructEngine();
		SetStartPosition(0);
		GotoPos(0);
	}

	#region Board
	private static bool IsSquare(int nPos)
	{
		// 0x10 and 0x1a have x 0 and x 10 and are off the board, as is 0xa1, which lies past 0x99.
		return nPos >= 0x11 && nPos <= 0x99 && (nPos & 0x0f) >= 1 && (nPos & 0x0f) <= 9;
	}
	// row counted from the side's own far end: 1 is the row where its pieces promote last
	private static int SideRow(int nPos, int nSide)
	{
		// For example, 0x15 is row 1 for DOWN, and 0x95 is row 1 for UP.
		return nSide == SS_UP ? 10 - (nPos >> 4) : nPos >> 4;
	}
	private static bool IsDead(int nKind, int nRow)
	{
		// Kinds 1 and 2 on row 1, and kind 3 on rows 1 and 2, would have no move left.
		return ((nKind == 1 || nKind == 2) && nRow == 1) || (nKind == 3 && nRow <= 2);
	}
	private static int CountFu(short[] board, int nX, int nOwner)
	{
		// Counts only the owner's unpromoted kind 1 pieces in column nX. A promoted piece is kind
		// 9 and is not counted.
		int nCount = 0;
		for (int y = 1; y <= 9; y++)
			if (board[nX + (y << 4)] == (1 | nOwner))
				nCount++;
		return nCount;
	}
	private static bool Reach(short[] board, int nSrcPos, int nDstPos)
	{
		int nKind = board[nSrcPos] & 0x0f;
		// UP pieces use the tables negated, so an UP kind 1 on 0x33 steps to 0x43.
		int nSign = (board[nSrcPos] & 0x80) != 0 ? -1 : 1;
		foreach (int nStep in s_nSteps[nKind])
			if (nSrcPos + nSign * nStep == nDstPos)
				return true;
		foreach (int nSlide in s_nSlides[nKind])
		{
			for (int p = nSrcPos + nSign * nSlide; IsSquare(p); p += nSign * nSlide)
			{
				if (p == nDstPos)
					return true;
				// A slide stops after the first occupied square but still reaches it, so captures
				// count. Whether that piece is the mover's own is left to the caller.
				if (board[p] != 0)
					break;
			}
		}
		return false;
	}
	private void SetStartPosition(int nHandi)
	{
		short[] nRow = { 2, 3, 4, 5, 8, 5, 4, 3, 2 };
		Array.Clear(m_nStartBoard, 0, 256);
		Array.Clear(m_nStartUpDai, 0, 8);
		Array.Clear(m_nStartDownDai, 0, 8);
		for (int x = 1; x <= 9; x++)
		{
			m_nStartBoard[x + 0x90] = nRow[x - 1];
			m_nStartBoard[x + 0x70] = 1;
			m_nStartBoard[x + 0x10] = (short)(nRow[x - 1] | 0x80);
			m_nStartBoard[x + 0x30] = 0x81;
		}
		m_nStartBoard[0x82] = 6;
		m_nStartBoard[0x88] = 7;
		// Handicaps remove UP pieces: 3 or more removes the 0x22 piece, 2 and 5 remove the 0x28
		// piece, and 1 and 4 remove the one on 0x19. For example, 4 removes 0x22 and 0x19. Any
		// handicap gives UP the first move.
		m_nStartBoard[0x22] = (nHandi >= 3) ? (short)0 : (short)0x87;
		m_nStartBoard[0x28] = (nHandi == 2 || nHandi == 5) ? (short)0 : (short)0x86;
		if (nHandi == 1 || nHandi == 4)
			m_nStartBoard[0x19] = 0;
		m_nStartTurn = (nHandi == 0) ? SS_DOWN : SS_UP;
	}
	// plays a move on the current position without checking it
	private void DoMove(MOVE move)
	{
		// A captured piece goes to the mover's hand as its base kind, since & 0x07 drops the
		// promotion and owner bits. For example, taking 0x8f adds one to index 7. A drop takes one
		// from that same hand.
		short nKind = (move.nSrcPos == 255) ? move.nSrcKind : m_nBoard[move.nSrcPos];
		byte[] hand = ((nKind & 0x80) != 0) ? m_nUpDai : m_nDownDai;
		if (m_nBoard[move.nDstPos] != 0)
			hand[m_nBoard[move.nDstPos] & 0x07]++;
		if (move.nSrcPos == 255)
			hand[nKind & 0x07]--;
		else
			m_nBoard[move.nSrcPos] = 0;
		m_nBoard[move.nDstPos] = (short)((move.nNaru == 8) ? nKind + 8 : nKind);
		m_nTurn ^= 1;
	}
	// the position after n plies of the kifu
	private void GotoPos(int n)
	{
		// Always replays from the start position, so any change to m_nBoard not copied into the
		// start position is lost.
		Array.Copy(m_nStartBoard, m_nBoard, 256);
		Array.Copy(m_nStartUpDai, m_nUpDai, 8);
		Array.Copy(m_nStartDownDai, m_nDownDai, 8);
		m_nTurn = m_nStartTurn;
		for (m_nCurPos = 0; m_nCurPos < n; m_nCurPos++)
			DoMove(m_pKifu[m_nCurPos]);
	}
	// a move as six numbers in MOVE field order (the engine's and the kifu file's form), and back
	private static short[] Numbers(MOVE move)
	{
		return new short[] { move.nSrcPos, move.nDstPos, move.nNaru, move.nSrcKind, move.nDstKind, move.nProperty };
	}
	private static void SetMove(MOVE move, short[] nNumbers, int nOffset)
	{
		move.nSrcPos = nNumbers[nOffset];
		move.nDstPos = nNumbers[nOffset + 1];
		move.nNaru = nNumbers[nOffset + 2];
		move.nSrcKind = nNumbers[nOffset + 3];
		move.nDstKind = nNumbers[nOffset + 4];
		move.nProperty = nNumbers[nOffset + 5];
	}
	private static short Flip(short nKind)
	{
		// Swaps the owner bit of a piece and leaves an empty square as 0.
		return (nKind == 0) ? nKind : (short)(nKind ^ 0x80);
	}
	public void SS_GetBoard(ref short[] board, ref byte[] up, ref byte[] down)
	{
		for (int p = 0; p < 256; p++)
			board[p] = (!m_bRotated) ? m_nBoard[p] : IsSquare(p) ? Flip(m_nBoard[0xaa - p]) : (short)0;
		Array.Copy(m_bRotated ? m_nDownDai : m_nUpDai, up, 8);
		Array.Copy(m_bRotated ? m_nUpDai : m_nDownDai, down, 8);
	}
	public void RotateMove(ref MOVE move)
	{
		// A source of 255 marks a drop, which has no source square to turn.
		if (move.nSrcPos != 255)
			move.nSrcPos = (short)(0xaa - move.nSrcPos);
		move.nDstPos = (short)(0xaa - move.nDstPos);
		move.nSrcKind = Flip(move.nSrcKind);
		move.nDstKind = Flip(move.nDstKind);
	}
	#endregion

	#region Rules
	public bool CheckOuteStatus(ref short[] board, ref byte[] up, ref byte[] down, int nSide)
	{
		// When nSide has no king, the index is -1, so the loop never runs and false is returned.
		int nKing = Array.IndexOf(board, (short)(8 | (nSide << 7)));
		for (int p = 0x11; nKing > 0 && p <= 0x99; p++)
			if (IsSquare(p) && board[p] != 0 && (board[p] & 0x80) != (nSide << 7) && Reach(board, p, nKing))
				return true;
		return false;
	}
	// 0 legal, 1 promotion optional, 2 promotion forced; -1 unreachable, -2 own king in check, -3 nifu, -4 dead drop
	public int SS_CheckMoveable(ref short[] board, ref byte[] up, ref byte[] down, short nSrcPos, short nDstPos, short nSrcKind)
	{
		int nOwner = nSrcKind & 0x80;
		int nSide = (nOwner != 0) ? SS_UP : SS_DOWN;
		int nKind = nSrcKind & 0x0f;
		// Checks run in order: the destination first, then the drop rules with a dead drop
		// reported before nifu, then reach for board moves, and last whether the mover's own king
		// is left in check.
		if (!IsSquare(nDstPos) || (board[nDstPos] != 0 && (board[nDstPos] & 0x80) == nOwner))
			return -1;
		if (nSrcPos == 255)
		{
			byte[] hand = (nSide == SS_UP) ? up : down;
			if (nKind < 1 || nKind > 7 || hand[nKind] == 0 || board[nDstPos] != 0)
				return -1;
			if (IsDead(nKind, SideRow(nDstPos, nSide)))
				return -4;
			if (nKind == 1 && CountFu(board, nDstPos & 0x0f, nOwner) > 0)
				return -3;
		}
		else if (!IsSquare(nSrcPos) || board[nSrcPos] != nSrcKind || !Reach(board, nSrcPos, nDstPos))
			return -1;
		// Only the board is copied for the check test; the hands stay as they are.
		short[] after = (short[])board.Clone();
		after[nDstPos] = nSrcKind;
		if (nSrcPos != 255)
			after[nSrcPos] = 0;
		if (CheckOuteStatus(ref after, ref up, ref down, nSide))
			return -2;
		// Drops, kind 5 and kinds 8 and up never promote, nor does a move with both squares
		// outside the side's rows 1 to 3. For example, DOWN kind 1 from 0x55 to 0x45 gives 0,
		// while 0x24 to 0x14 gives 2 because row 1 leaves it no move.
		if (nSrcPos == 255 || nKind == 5 || nKind >= 8 || (SideRow(nSrcPos, nSide) > 3 && SideRow(nDstPos, nSide) > 3))
			return 0;
		return IsDead(nKind, SideRow(nDstPos, nSide)) ? 2 : 1;
	}
	public int SS_CheckMoveable(short nSrcPos, short nDstPos, short nSrcKind)
	{
		// Works in layer coordinates, and also refuses a piece of the side that is not to move.
		if (m_nCurPos >= SS_KIFU_SIZE)
			return -5;
		if ((((nSrcKind & 0x80) != 0) ? SS_UP : SS_DOWN) != m_nTurn)
			return -1;
		return SS_CheckMoveable(ref m_nBoard, ref m_nUpDai, ref m_nDownDai, nSrcPos, nDstPos, nSrcKind);
	}
	public int SS_PlayMove(ref MOVE move)
	{
		if (move.nSrcPos == SS_TORYO)
		{
			m_bEnded = true;
			return 0;
		}
		if (move.nSrcPos != 255)
			move.nSrcKind = m_nBoard[move.nSrcPos];
		int nResult = SS_CheckMoveable(move.nSrcPos, move.nDstPos, move.nSrcKind);
		// Results 1 and 2 are accepted, and the move promotes only when the caller set nNaru to 8.
		if (nResult < 0)
			return nResult;
		move.nDstKind = m_nBoard[move.nDstPos];
		MOVE kifu = m_pKifu[m_nCurPos];
		SetMove(kifu, Numbers(move), 0);
		DoMove(kifu);
		m_nCurPos++;
		// Playing cuts the kifu at this ply, so a move at ply 5 of a 10-move kifu leaves 6 moves.
		m_nKifuSize = m_nCurPos;
		return 0;
	}
	public void SS_GetLastMove(ref MOVE move)
	{
		// With no move played, the move keeps its reset values; otherwise it is given in view
		// coordinates.
		move.ResetVal();
		if (m_nCurPos == 0)
			return;
		SetMove(move, Numbers(m_pKifu[m_nCurPos - 1]), 0);
		if (m_bRotated)
			RotateMove(ref move);
	}
	#endregion

	#region Kifu, replay, save
	public int SS_GetCurrentPos()
	{
		return m_nCurPos;
	}
	public int SS_GetKifuSize()
	{
		return m_nKifuSize;
	}
	public void SS_InitMoveKifu(int nType, int nPos)
	{
		m_bEnded = false;
		if (nType == SS_INIT_KIFU)
		{
			m_nKifuSize = 0;
			GotoPos(0);
		}
		else
			m_nKifuSize = (nPos == -1) ? m_nCurPos : nPos;
	}
	public void SS_Replay_Direct(int nPos)
	{
		GotoPos(nPos);
	}
	public void SS_Replay_Rel(int nStep)
	{
		if (nStep == SS_REPLAY_START)
			GotoPos(0);
		else if (nStep == SS_REPLAY_END)
			GotoPos(m_nKifuSize);
		else
			GotoPos(Math.Max(0, Math.Min(m_nKifuSize, m_nCurPos + nStep)));
	}
	// replays the whole kifu from the start position, checking each move: 0 when one is illegal
	public int SS_CheckKifu(int nPos)
	{
		int nSize = m_nKifuSize;
		GotoPos(0);
		// SS_PlayMove resets m_nKifuSize to each move's ply. On success it ends back at nSize; on
		// failure it equals the number of moves that passed.
		for (int i = 0; i < nSize; i++)
			if (SS_PlayMove(ref m_pKifu[i]) != 0)
				return 0;
		return 1;
	}
	public void SS_Mata()
	{
		// Goes back one ply, and a second time when the side then to move has player value 1, the
		// value SS_CheckSennitite treats as the computer. The kifu size is kept, so the taken-back
		// moves remain until a new move cuts them.
		if (m_nCurPos > 0)
			GotoPos(m_nCurPos - 1);
		if (SS_GetCurrentPlayer() == 1 && m_nCurPos > 0)
			GotoPos(m_nCurPos - 1);
	}
	public bool SS_SaveKifu(string fileName, string title, string date)
	{
		GameData data = new GameData();
		data.title = title;
		data.date = date;
		data.setting = new byte[] { m_PlaySetting.nUpPlayer, m_PlaySetting.nDownPlayer, m_PlaySetting.nTeaiHatu, m_PlaySetting.nComLevel };
		data.board = m_nStartBoard;
		data.upDai = m_nStartUpDai;
		data.downDai = m_nStartDownDai;
		data.turn = m_nStartTurn;
		// The moves are packed six numbers each, in the order Numbers gives.
		data.moves = new short[m_nKifuSize * 6];
		for (int i = 0; i < m_nKifuSize; i++)
			Array.Copy(Numbers(m_pKifu[i]), 0, data.moves, i * 6, 6);
		data.ended = m_bEnded;
		try
		{
			using (FileStream stream = File.Create(Application.persistentDataPath + "/" + fileName))
				new BinaryFormatter().Serialize(stream, data);
		}
		catch (Exception)
		{
			// Any failure creating or writing the file gives false.
			return false;
		}
		return true;
	}
	// 0 when the kifu cannot be read, 1 for a game still in play, 2 for an ended one
	public int SS_ReadKifu(string fileName, int nGameKind, int nFirstPlayer, int nLevel)
	{
		GameData data;
		try
		{
			using (FileStream stream = File.OpenRead(Application.persistentDataPath + "/" + fileName))
				data = (GameData)new BinaryFormatter().Deserialize(stream);
		}
		catch (Exception)
		{
			// A missing or unreadable file gives 0 and leaves the layer unchanged.
			return 0;
		}
		m_PlaySetting = new PLAY_SETTING();
		m_PlaySetting.nUpPlayer = data.setting[0];
		m_PlaySetting.nDownPlayer = data.setting[1];
		m_PlaySetting.nTeaiHatu = data.setting[2];
		m_PlaySetting.nComLevel = data.setting[3];
		Array.Copy(data.board, m_nStartBoard, 256);
		Array.Copy(data.upDai, m_nStartUpDai, 8);
		Array.Copy(data.downDai, m_nStartDownDai, 8);
		m_nStartTurn = data.turn;
		m_nKifuSize = data.moves.Length / 6;
		for (int i = 0; i < m_nKifuSize; i++)
			SetMove(m_pKifu[i], data.moves, i * 6);
		// Replays and checks every move, leaving the layer at the last ply. An illegal move gives
		// 0 with the loaded settings and start position already in place; m_bRotated is never
		// changed here.
		if (SS_CheckKifu(m_nKifuSize) == 0)
			return 0;
		m_bEnded = data.ended;
		return m_bEnded ? 2 : 1;
	}
	public int SS_GetStatus()
	{
		return m_nStatus;
	}
	public void SS_SetStatus(int nStatus)
	{
		m_nStatus = nStatus;
	}
	public void SS_GetPlayInfo(ref PLAY_SETTING setting)
	{
		setting = m_PlaySetting;
	}
	/// <summary>
	/// bNew sets the start position from the handicap and sets the rotation. bEdit makes the
	/// current board, hands and turn the start position. Either one then empties the kifu and
	/// returns to ply 0.
	/// </summary>
	public void SS_SetPlayInfo(ref PLAY_SETTING setting, bool bNew, bool bEdit)
	{
		m_PlaySetting = setting;
		if (bNew)
		{
			SetStartPosition(setting.nTeaiHatu);
			m_bRotated = (setting.nDownPlayer == 1);
		}
		if (bEdit)
		{
			Array.Copy(m_nBoard, m_nStartBoard, 256);
			Array.Copy(m_nUpDai, m_nStartUpDai, 8);
			Array.Copy(m_nDownDai, m_nStartDownDai, 8);
			m_nStartTurn = m_nTurn;
		}
		if (bNew || bEdit)
			SS_InitMoveKifu(SS_INIT_KIFU, -1);
	}
	public int SS_GetCurrentPlayer()
	{
		// Returns the player value set for the side to move.
		return (m_nTurn == SS_UP) ? m_PlaySetting.nUpPlayer : m_PlaySetting.nDownPlayer;
	}
	public void SS_OnEditBoard(int nMode)
	{
		// Clears every piece except the kings, kind 8 in the low four bits, and empties both
		// hands; the start position is untouched.
		for (int p = 0; p < 256; p++)
			if ((m_nBoard[p] & 0x0f) != 8)
				m_nBoard[p] = 0;
		Array.Clear(m_nUpDai, 0, 8);
		Array.Clear(m_nDownDai, 0, 8);
	}
	// 0 valid, -1 the side not to move is in check, -2 a king missing, -3 nifu
	public int SS_ExitEditBoard()
	{
		// For each side, a missing king is reported before nifu. The check test runs only when
		// both sides pass.
		for (int nSide = SS_DOWN; nSide <= SS_UP; nSide++)
		{
			if (Array.IndexOf(m_nBoard, (short)(8 | (nSide << 7))) < 0)
				return -2;
			for (int x = 1; x <= 9; x++)
				if (CountFu(m_nBoard, x, nSide << 7) > 1)
					return -3;
		}
		if (CheckOuteStatus(ref m_nBoard, ref m_nUpDai, ref m_nDownDai, m_nTurn ^ 1))
			return -1;
		return 0;
	}
	#endregion

	#region Thinking and game end
	public void SS_SetEngineLevel()
	{
		ShogiEngine.SetComLevel(ShogiEngine.m_nEngine, m_PlaySetting.nComLevel);
	}
	// m_fIsThinking becomes true when the computer's answer is ready
	public void SS_StartThinkFromBoard(int nMode)
	{
		m_fIsThinking = false;
		new Thread(() =>
		{
			// The thread reads the layer's live arrays, then calls m_GameView.OnMoveFind before
			// setting the flag, so that callback runs on this worker thread.
			ShogiEngine.UpdateBoard(ShogiEngine.m_nEngine, m_nBoard, m_nUpDai, m_nDownDai, m_nCurPos, 0, false, m_nTurn);
			ShogiEngine.FindMove(ShogiEngine.m_nEngine, m_nTurn);
			m_GameView.OnMoveFind();
			m_fIsThinking = true;
		}).Start();
	}
	public int SS_GetMove(ref MOVE move)
	{
		short[] nMove = new short[6];
		int[] nResult = new int[1];
		ShogiEngine.GetMoves(ShogiEngine.m_nEngine, ref nMove, ref nResult, m_nTurn);
		SetMove(move, nMove, 0);
		MOVE last = (m_nCurPos > 0) ? m_pKifu[m_nCurPos - 1] : null;
		// A mate result right after a drop of kind 1 is reported as SS_UTIHU_TUME instead.
		if (nResult[0] == ShogiEngine.SS_TUMI_ONCOM && last != null && last.nSrcPos == 255 && (last.nSrcKind & 0x0f) == 1)
			return ShogiEngine.SS_UTIHU_TUME;
		return nResult[0];
	}
	public bool SS_CheckTsumi()
	{
		ShogiEngine.UpdateBoard(ShogiEngine.m_nEngine, m_nBoard, m_nUpDai, m_nDownDai, m_nCurPos, 0, false, m_nTurn);
		return ShogiEngine.CheckTsumi(ShogiEngine.m_nEngine) != 0;
	}
	// four-fold repetition: 1 draw, 2 the human gave every check since and loses, 3 the computer did
	public int SS_CheckSennitite()
	{
		int n = m_nCurPos;
		// keys[i] and oute[i] describe the position after i plies; oute[i] is true when the side
		// to move there is in check.
		string[] keys = new string[n + 1];
		bool[] oute = new bool[n + 1];
		GotoPos(0);
		for (int i = 0; i <= n; i++)
		{
			if (i > 0)
				DoMove(m_pKifu[i - 1]);
			keys[i] = string.Join(",", m_nBoard) + "|" + string.Join(",", m_nUpDai) + "|" + string.Join(",", m_nDownDai) + "|" + m_nTurn;
			oute[i] = CheckOuteStatus(ref m_nBoard, ref m_nUpDai, ref m_nDownDai, m_nTurn);
		}
		// The loop's DoMove calls leave the board at ply n but m_nCurPos at 0, so it is set back
		// here.
		m_nCurPos = n;
		int nFirst = Array.IndexOf(keys, keys[n]);
		// The current position must have occurred four times, itself included, and its first
		// occurrence starts the cycle.
		if (Array.FindAll(keys, k => k == keys[n]).Length < 4)
			return 0;
		bool[] bAllOute = { true, true };
		// Move i is played by the start side when i is even. A side with any move in the cycle
		// that fails to give check loses its all-check flag.
		for (int i = nFirst; i < n; i++)
			if (!oute[i + 1])
				bAllOute[m_nStartTurn ^ (i & 1)] = false;
		// 1 means a draw. A side that checked on every move makes it 3 when that side's player
		// value is 1, and 2 otherwise. When both sides did, UP decides.
		int nKind = 1;
		for (int nSide = SS_DOWN; nSide <= SS_UP; nSide++)
			if (bAllOute[nSide])
				nKind = (((nSide == SS_UP) ? m_PlaySetting.nUpPlayer : m_PlaySetting.nDownPlayer) == 1) ? 3 : 2;
		// The result goes to the view, and 1 is returned whenever the repetition count is reached.
		m_GameView.ProcSennichiteMove(nKind);
		return 1;
	}
	#endregion
}
