/*
 * Plays whole games through the host: each test sets app fields, starts a scene, taps squares or
 * calls the panel's handlers, then reads back cells, the message box, the animation log or the
 * kifu. A cell reads as four characters: v for an UP piece, then the piece name or " ." for an
 * empty square, then * for a square offered as a target or + for the last move.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// One test a job, through the host's scene: taps on the squares, the button handlers, the screen read back.
public class PlayTests : Game
{
	[Fact]
	public void ComputerAnswersAndMovesFirstWhenTheHumanIsSecond()
	{
		// Game kind 1 lets the computer answer at once, so after the human's 77-76 the kifu holds
		// two moves and DOWN is to move again.
		Run("app m_nGameKind 1", "start");
		Tap(77, 76);
		Assert.Equal(2, layer.SS_GetKifuSize());
		Assert.Equal(MLayer.SS_DOWN, layer.m_nTurn);
		Assert.Equal(" FU ", Cell(76));

		// With the computer moving first, the board is rotated and one move is already played,
		// while the DOWN king is still on 59.
		Run("app m_nFirstPlayer 1", "call OnNewGame", "call KeyPressMsg_YES", "start");
		Assert.True(layer.m_bRotated);
		Assert.Equal(1, layer.SS_GetKifuSize());
		Assert.Equal(" OU ", Cell(59));
	}

	[Fact]
	public void HumanAgainstHumanAlternatesTurns()
	{
		Run("start");
		// Tapping an UP pawn on DOWN's turn offers nothing; after DOWN plays 77-76, the same tap
		// marks 34.
		Tap(33);
		Assert.Equal("  . ", Cell(34));
		Tap(77, 76, 33);
		Assert.Equal("  .*", Cell(34));
		Tap(34);
		Assert.Equal("vFU ", Cell(34));
		Assert.Equal(MLayer.SS_DOWN, layer.m_nTurn);
	}

	[Fact]
	public void HandicapTakesTheUpPiecesAndUpMovesFirst()
	{
		// Handicap 4 clears the UP pieces on 22 and 91 and gives UP the first move.
		Run("app m_nHandi 4", "start");
		Assert.Equal("  . ", Cell(22));
		Assert.Equal("  . ", Cell(91));
		Assert.Equal("vKA ", Cell(82));
		Assert.Equal(MLayer.SS_UP, layer.m_nTurn);
	}

	[Fact]
	public void PickShowsTheMovableSquaresThenMoves()
	{
		Run("app m_bShowLastMove true", "start");
		// At the start the rook on 28 has no free square, so nothing is marked, while the pawn on
		// 77 gets exactly one mark.
		Tap(28);
		Assert.DoesNotContain("*", Host.Screen());
		Tap(77);
		Assert.Single(Host.Screen(), c => c == '*');
		Tap(76);
		Assert.Equal(" FU+", Cell(76));
		Assert.Equal("  . ", Cell(77));
	}

	[Fact]
	public void DropOffersNeitherNifuNorDeadSquares()
	{
		Load("OU59 FU57 vOU11", downHand: "FU");
		// Hand slots go by piece code, so slot 1 is the pawn. Square 55 is refused because it
		// would be a second pawn on the file of FU57, and 41 because a pawn there could never
		// move.
		Run("tap ZoomView/SubBack/DownDai/1");
		Assert.Equal("  .*", Cell(45));
		Assert.Equal("  . ", Cell(55));
		Assert.Equal("  . ", Cell(41));
		Tap(45);
		Assert.Equal(" FU ", Cell(45));
		Assert.Equal("", Host.Hand("DownDai"));
	}

	[Fact]
	public void PromotionAsksWhenOptionalAndNotWhenForced()
	{
		Load("OU59 GI44 GI64 FU72 vOU95");
		// The silver entering the zone may promote, so the game asks; the pawn reaching rank 1
		// must promote, so no question comes. The UP king steps 95-94-95 only to pass the turn.
		Tap(44, 43);
		Assert.Equal("成りますか？ [YES NO]", Host.Message());
		Run("call KeyPressMsg_YES");
		Assert.Equal(" NG ", Cell(43));
		Tap(95, 94, 64, 63);
		Run("call KeyPressMsg_NO");
		Assert.Equal(" GI ", Cell(63));
		Tap(94, 95, 72, 71);
		Assert.Null(Host.Message());
		Assert.Equal(" TO ", Cell(71));
	}

	[Fact]
	public void CheckIsAnnouncedAfterTheComputersMove()
	{
		// UP is to move and is the computer, so it plays at start: its rook takes the gold on 55
		// and gives check.
		Load("OU59 KI55 vHI51 vOU11", MLayer.SS_UP, upPlayer: 1);
		Assert.Equal("vHI ", Cell(55));
		Assert.Equal("王手です。 [OK]", Host.Message());
	}

	[Fact]
	public void HumanMatesTheComputerAndTheGameGoesToReplay()
	{
		// Hand slot 5 is the gold; dropped on 52 and backed by FU53, it mates the UP king.
		Load("OU19 FU53 vOU51", upPlayer: 1, downHand: "KI");
		Run("tap ZoomView/SubBack/DownDai/5");
		Tap(52);
		Assert.Contains("WinLoseAnim(gameendwin_1)", Host.anims);
		Assert.True(view.isGameReplay());
	}

	[Fact]
	public void ComputerMatesTheHuman()
	{
		// The UP computer drops its gold on 58, backed by its pawn on 57, and mates.
		Load("OU59 vFU57 vOU11", MLayer.SS_UP, upPlayer: 1, upHand: "KI");
		Assert.Equal("vKI ", Cell(58));
		Assert.Contains("WinLoseAnim(gameendlose_1)", Host.anims);
	}

	[Fact]
	public void PawnDropMateLoses()
	{
		// The UP king's own lances and the gold leave it no escape, so the pawn drop on 52 mates,
		// and that loses for the player who dropped it.
		Load("OU19 KI53 vOU51 vKY41 vKY61", upPlayer: 1, downHand: "FU");
		Run("tap ZoomView/SubBack/DownDai/1");
		Tap(52);
		Assert.Equal("打ち歩詰みです。あなたの負けです。 [OK]", Host.Message());
	}

	[Fact]
	public void FourfoldRepetitionDrawsAndPerpetualCheckLoses()
	{
		// Eleven loaded moves plus the tapped 52-51 bring the start position back for the fourth
		// time, which is a draw. In the second game every rook move gives check, so the same
		// repetition loses for the side giving check.
		Load("OU59 vOU51", moves: "59-58 51-52 58-59 52-51 59-58 51-52 58-59 52-51 59-58 51-52 58-59");
		Tap(52, 51);
		Assert.Contains("DrawAnim", Host.anims);
		Assert.True(view.isGameReplay());

		// A new scene is built before the second Load, because the first game has already ended in
		// replay.
		view = Host.Build();
		Load("OU19 HI55 vOU61", moves: "55-65 61-51 65-55 51-61 55-65 61-51 65-55 51-61 55-65 61-51 65-55");
		Tap(51, 61);
		Assert.Contains("WinLoseAnim(gameendlose_1)", Host.anims);
	}

	[Fact]
	public void MataTakesBackTheHumansMoveAndTheAnswer()
	{
		Run("app m_nGameKind 1", "start");
		Tap(77, 76);
		// Mata takes back both the human's move and the computer's answer, leaving an empty kifu.
		Run("call OnMata");
		Assert.Equal(0, layer.SS_GetKifuSize());
		Assert.Equal(" FU ", Cell(77));
	}

	[Fact]
	public void ResignAsksThenEndsInReplay()
	{
		Run("start", "call OnToryo");
		Assert.Equal("投了しますか？ [YES NO]", Host.Message());
		Run("call KeyPressMsg_YES");
		Assert.Contains("ResignAnim", Host.anims);
		Assert.True(view.isGameReplay());
	}

	[Fact]
	public void ReplayStepsAndPlayResumesFromTheShownPosition()
	{
		Run("start");
		// Three moves are played. After resigning, OnLast and then OnPrev show position 2, where
		// the pawn on 27 has not yet moved.
		Tap(77, 76, 33, 34, 27, 26);
		Run("call OnToryo", "call KeyPressMsg_YES", "call OnFirst");
		Assert.Equal(" FU ", Cell(77));
		Run("call OnNext");
		Assert.Equal(1, layer.SS_GetCurrentPos());
		Run("call OnLast", "call OnPrev");
		Assert.Equal(2, layer.SS_GetCurrentPos());
		Assert.Equal(" FU ", Cell(27));
		// OnReplay resumes play from the shown position and drops the third move, so the kifu
		// holds two moves and playing 27-26 again makes three.
		Run("call OnReplay");
		Assert.True(view.isGamePlay());
		Assert.Equal(2, layer.SS_GetKifuSize());
		Tap(27, 26);
		Assert.Equal(3, layer.SS_GetKifuSize());
	}

	[Fact]
	public void MenuOffersPlayOrReplayItems()
	{
		Run("start", "call OnMenu");
		// During play the menu holds items 1 to 5; once the game has ended in replay, items 3 and
		// 4 give way to 6 and 7.
		Assert.Contains("MenuBox(1 2 3 4 5)", Host.Screen());
		Run("call CloseAfxMenu", "call OnToryo", "call KeyPressMsg_YES", "call OnMenu");
		Assert.Contains("MenuBox(1 2 5 6 7)", Host.Screen());
	}

	[Fact]
	public void SlotSaveListsOverwritesAndDeletes()
	{
		Run("start");
		Tap(77, 76);
		// The game goes to slot 3 and is listed there. A second save to the same slot asks before
		// overwriting, and a delete also asks, then removes mshogi3.dat and empties the slot's
		// line.
		Run("call OnMenuSave", "call OnSaveItemClicked 3", "call onSaveBtnClicked");
		Assert.Contains("3:人間対人間 平手", Host.Screen());
		Run("call onSaveBtnClicked");
		Assert.StartsWith("すでに棋譜データが", Host.Message());
		Run("call KeyPressMsg_YES", "call onDeleteBtnClicked");
		Assert.StartsWith("棋譜データを削除します。", Host.Message());
		Run("call KeyPressMsg_YES");
		Assert.False(File.Exists(Path.Combine(folder, "mshogi3.dat")));
		Assert.Contains("3:,", Host.Screen());
	}

	[Fact]
	public void QuickSaveWritesALoadableKifuUpToTheLimit()
	{
		Run("start");
		Tap(77, 76);
		Run("call OnSave", "call KeyPressMsg_YES");
		// The quick-save count is still 1 in the newly built scene, and the saved name loads back
		// to the same position.
		Assert.Equal(1, Host.app.m_nKifuCount);
		string name = Host.app.m_lastKifuName;

		view = Host.Build();
		Assert.Equal(1, Host.app.m_nKifuCount);
		Run("app m_readKifuName " + name, "app m_bKifuRead true", "start");
		Assert.Equal(" FU ", Cell(76));
		// With the count set to 100, the save is refused with a message.
		Run("app m_nKifuCount 100", "call OnSave");
		Assert.Equal("保存できる棋譜ファイルは\n１００までなので保存できません。 [OK]", Host.Message());
	}

	[Fact]
	public void LoadResumesAGameInPlayAndOpensAnEndedOneInReplay()
	{
		// A kifu not marked as ended resumes in play with UP to move next. One marked as ended
		// opens in replay at its last position. A missing file reports failure and play does not
		// start.
		Load("OU59 vOU51", moves: "59-58");
		Assert.True(view.isGamePlay());
		Assert.Equal(MLayer.SS_UP, layer.m_nTurn);

		view = Host.Build();
		Load("OU59 vOU51", moves: "59-58", ended: true);
		Assert.True(view.isGameReplay());
		Assert.Equal(" OU ", Cell(58));

		view = Host.Build();
		Run("app m_readKifuName missing.dat", "app m_bKifuRead true", "start");
		Assert.Equal("棋譜の読込が失敗しました。 [OK]", Host.Message());
		Assert.False(view.isGamePlay());
	}

	[Fact]
	public void NewGameExitAndOptionsOpenTheirScreens()
	{
		Run("start", "call OnOption");
		Assert.Contains("OptionPanel", Host.Screen());
		// After YES, a new game opens the new-game panel together with the option panel.
		Run("call OnNewGame", "call KeyPressMsg_YES");
		Assert.Contains("open: NewGamePanel OptionPanel", Host.Screen());
		Run("start");
		StringWriter log = new StringWriter();
		// Console output is captured so the ad stub's log line can be checked, and standard output
		// is restored afterwards.
		Console.SetOut(log);
		Run("call OnExit", "call KeyPressMsg_YES");
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		Assert.Contains("open: MenuPanel", Host.Screen());
		Assert.Contains("AdMob: interstitial requested", log.ToString());
	}

	[Fact]
	public void ZoomInAndOut()
	{
		// zoomIn doubles the board's scale and shifts ZoomView; zoomOut puts the scale back to 1
		// and the position back to 0.
		Run("start", "call zoomIn 7 7 111.2 130");
		Transform zoom = view.transform.Find("ZoomView");
		Assert.Equal(2f, zoom.Find("SubBack").localScale.x);
		Assert.Equal(-333.6f, zoom.localPosition.x, 3);
		Run("call zoomOut");
		Assert.Equal(1f, zoom.Find("SubBack").localScale.x);
		Assert.Equal(0f, zoom.localPosition.x);
	}

	[Fact]
	public void AutoModesSaveAndCheckKifus()
	{
		// Auto mode 1 saves the game as autokifu1.dat at start and stays in play. Auto mode 2
		// reads the named kifu and reports success or failure.
		Run("app m_nAutoMode 1", "start");
		Assert.True(File.Exists(Path.Combine(folder, "autokifu1.dat")));
		Assert.True(view.isGamePlay());

		view = Host.Build();
		Run("app m_nAutoMode 2", "app m_readKifuName autokifu1.dat", "start");
		Assert.Equal("棋譜の読込が完了しました。 [OK]", Host.Message());
		Run("call OnToryo");
		view = Host.Build();
		Run("app m_nAutoMode 2", "app m_readKifuName missing.dat", "start");
		Assert.Equal("棋譜の読込が失敗しました。 [OK]", Host.Message());
	}
}
