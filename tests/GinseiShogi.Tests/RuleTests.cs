/*
 * Checks MLayer's move rules directly on boards built by Board and Hand, without any taps.
 * SS_CheckMoveable returns 0 for a legal move, 1 when promotion is optional and 2 when it is
 * forced. The refusal codes are: -1 illegal or blocked, -2 leaves one's own king in check, -3 a
 * second pawn on a file, -4 a drop where the piece could never move, -5 a full kifu.
 */
using Xunit;

// The rules the jobs rest on, on MLayer's own boards (view and engine coordinates alike).
public class RuleTests : Game
{
	private int Check(string pieces, int src, int dst, string downHand = "", string upHand = "")
	{
		short[] board = Board(pieces);
		byte[] up = Hand(upHand), down = Hand(downHand);
		// Squares go from xy to the engine index as in Board, so 55 becomes 5 + 5*16 = 85.
		short nSrc = (short)(src / 10 + (src % 10 << 4));
		short nDst = (short)(dst / 10 + (dst % 10 << 4));
		// A src above 100 means a drop: the piece code is src - 100, and 255 is passed as the
		// source square.
		short nKind = src > 100 ? (short)(src - 100) : board[nSrc];
		return layer.SS_CheckMoveable(ref board, ref up, ref down, src > 100 ? (short)255 : nSrc, nDst, nKind);
	}

	/// <summary>
	/// GI22 to 33 and vGI77 to 88 give 1 because leaving the zone also allows promotion. KE54 to 42
	/// gives 2 because a knight on rank 2 could not move again.
	/// </summary>
	[Theory]
	[InlineData("FU55", 55, 54, 0)]
	[InlineData("FU55", 55, 56, -1)]
	[InlineData("vFU55", 55, 56, 0)]
	[InlineData("KY55", 55, 52, 1)]
	[InlineData("KY55", 55, 51, 2)]
	[InlineData("KY55 vFU53", 55, 52, -1)]
	[InlineData("KE55", 55, 43, 1)]
	[InlineData("KE54", 54, 42, 2)]
	[InlineData("KE55", 55, 53, -1)]
	[InlineData("GI55", 55, 46, 0)]
	[InlineData("GI55", 55, 56, -1)]
	[InlineData("KI55", 55, 56, 0)]
	[InlineData("KI55", 55, 46, -1)]
	[InlineData("KI53", 53, 52, 0)]
	[InlineData("KA55", 55, 22, 1)]
	[InlineData("KA55 FU33", 55, 22, -1)]
	[InlineData("HI55", 55, 95, 0)]
	[InlineData("OU55", 55, 44, 0)]
	[InlineData("TO55", 55, 46, -1)]
	[InlineData("NG55", 55, 56, 0)]
	[InlineData("UM55", 55, 56, 0)]
	[InlineData("UM55", 55, 28, 0)]
	[InlineData("RY55", 55, 44, 0)]
	[InlineData("RY55", 55, 15, 0)]
	[InlineData("GI22", 22, 33, 1)]
	[InlineData("vGI77", 77, 88, 1)]
	[InlineData("FU55 KI54", 55, 54, -1)]
	[InlineData("OU59 KI58 vHI51", 58, 48, -2)]
	[InlineData("OU59 vHI51", 59, 49, 0)]
	[InlineData("OU59 vKA37", 59, 48, -2)]
	public void BoardMoves(string pieces, int src, int dst, int expected)
	{
		Assert.Equal(expected, Check(pieces, src, dst));
	}

	/// <summary>
	/// Source 102 asks to drop a lance that the hand does not hold, and it gets -1, as does a drop
	/// on an occupied square.
	/// </summary>
	[Theory]
	[InlineData("OU59", 101, 45, "FU", 0)]
	[InlineData("OU59 FU57", 101, 55, "FU", -3)]
	[InlineData("OU59 TO57", 101, 55, "FU", 0)]
	[InlineData("OU59", 101, 41, "FU", -4)]
	[InlineData("OU59", 103, 42, "KE", -4)]
	[InlineData("OU59", 102, 45, "FU", -1)]
	[InlineData("OU59 vFU45", 101, 45, "FU", -1)]
	[InlineData("OU59 vHI51", 107, 45, "HI", -2)]
	public void Drops(string pieces, int src, int dst, string hand, int expected)
	{
		Assert.Equal(expected, Check(pieces, src, dst, hand));
	}

	[Fact]
	public void FullKifuRefusesMoreMoves()
	{
		Run("start");
		MOVE move = new MOVE();
		// The entries are the engine squares 59, 58, 51 and 52, read in pairs by i % 4 * 2, so the
		// two kings step back and forth.
		short[] shuffle = { 0x95, 0x85, 0x15, 0x25, 0x85, 0x95, 0x25, 0x15 };
		for (int i = 0; i < MLayer.SS_KIFU_SIZE; i++)
		{
			move.nSrcPos = shuffle[i % 4 * 2];
			move.nDstPos = shuffle[i % 4 * 2 + 1];
			Assert.Equal(0, layer.SS_PlayMove(ref move));
		}
		// Once SS_KIFU_SIZE moves are recorded, both checking and playing one more move return -5.
		Assert.Equal(-5, layer.SS_CheckMoveable(0x95, 0x85, 8));
		Assert.Equal(-5, layer.SS_PlayMove(ref move));
	}

	[Theory]
	[InlineData("OU59 vKE47", 0, true)]
	[InlineData("OU59 vHI51 FU55", 0, false)]
	[InlineData("OU59 vKA95", 0, true)]
	[InlineData("vOU51 KI52", 1, true)]
	[InlineData("vOU51 KI53", 1, false)]
	public void CheckOuteStatusSeesAttacks(string pieces, int side, bool expected)
	{
		// Side 0 asks about the DOWN king and side 1 about the UP king. FU55 blocks the rook's
		// line, while the knight on 47 and the bishop on 95 both reach 59.
		short[] board = Board(pieces);
		byte[] up = new byte[8], down = new byte[8];
		Assert.Equal(expected, layer.CheckOuteStatus(ref board, ref up, ref down, side));
	}
}
