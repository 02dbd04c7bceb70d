/*
 * Turns a tap on a board square or hand piece into a pick, a move or a cancel on the shared
 * GamePlayManager. A tap on one of the mover's own pieces or hand slots stores the pick and asks
 * the view for the squares it may reach. A later tap on a square the view marks as movable builds
 * a MOVE and hands it to ProcHumMove, or first asks about promotion.
 */
using UnityEngine;

// A board square ("xy") or a hand piece ("1".."7" under DownDai or UpDai): the human's input.
public class KomaObject : MonoBehaviour
{
	public enum BoardType { Board, Down, Up }
	public BoardType KomaType;

	void OnClick()
	{
		GamePlayManager view = GamePlayManager.Instance;
		MLayer layer = view.app.m_Layer;
		// Taps are ignored while the view blocks touch, outside play, on the computer's turn, or
		// while the layer's thinking flag is set.
		if (view.blockTouch || !view.isGamePlay() || view.isComPlayer() || layer.m_fIsThinking)
			return;
		// the side to move, in view terms
		int nOwner = ((layer.m_nTurn == MLayer.SS_UP) != layer.m_bRotated) ? 0x80 : 0;
		if (KomaType != BoardType.Board)
		{
			// Hand objects are named by base kind, so "3" picks kind 3. A tap on the other side's
			// hand, or on a kind whose count is zero, does nothing.
			int nKind = gameObject.name[0] - '0';
			byte[] hand = (KomaType == BoardType.Up) ? view.m_nUpDai : view.m_nDownDai;
			if ((KomaType == BoardType.Up) != (nOwner != 0) || hand[nKind] == 0)
				return;
			view.CancelPickKoma();
			view.m_nPickKoma = nKind | nOwner;
			// A pick position of -1 marks a drop, and the move branch below tests it to build a
			// drop.
			view.m_nPickPosX = -1;
			view.m_nPickPosY = -1;
			view.SearchUtsuablePos();
			return;
		}
		int x = gameObject.name[0] - '0';
		int y = gameObject.name[1] - '0';
		// The square name "xy" becomes x + (y << 4), so "77" gives 0x77, which is 119.
		short nPos = (short)(x + (y << 4));
		if (view.isMovablePos(x, y))
		{
			view.m_nCurX = (byte)x;
			view.m_nCurY = (byte)y;
			MOVE move = new MOVE();
			move.nDstPos = nPos;
			if (view.m_nPickPosX < 0)
			{
				// A source of 255 means a drop of nSrcKind, as MLayer reads it.
				move.nSrcPos = 255;
				move.nSrcKind = (short)view.m_nPickKoma;
				view.ProcHumMove(ref move);
				return;
			}
			move.nSrcPos = (short)(view.m_nPickPosX + (view.m_nPickPosY << 4));
			int nResult = layer.SS_CheckMoveable(ref view.m_nBoard, ref view.m_nUpDai, ref view.m_nDownDai, move.nSrcPos, nPos, view.m_nBoard[move.nSrcPos]);
			// A result of 1 means promotion is optional, so the move waits for the player's answer
			// to MSG_NARU. A result of 2 forces promotion with nNaru 8, which adds 8 to the kind
			// when the move is played.
			if (nResult == 1)
			{
				view.SetMsg(GamePlayManager.MSG_NARU);
				return;
			}
			move.nNaru = (short)((nResult == 2) ? 8 : 0);
			view.ProcHumMove(ref move);
		}
		else if (view.m_nBoard[nPos] != 0 && (view.m_nBoard[nPos] & 0x80) == nOwner)
		{
			view.CancelPickKoma();
			view.m_nPickKoma = view.m_nBoard[nPos];
			view.m_nPickPosX = x;
			view.m_nPickPosY = y;
			view.m_SelectedKoma = this;
			view.Draw_LastMove();
			view.SearchMovablePos(nPos);
		}
		else
			view.CancelPickKoma();
	}
}
