/*
 * Builds a fresh host scene for each test, saving into its own temporary folder, and gives
 * subclasses helpers that tap squares, read cells and start games from positions written as text.
 * Board and Hand turn piece strings into the engine's arrays. Load packs those arrays with a move
 * list into a GameData file in that folder, and the host's commands then read it back.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

// A fresh scene of the host example, with its own save folder; positions come in as saved kifus.
public class Game
{
	/// <summary>
	/// A piece's code is its index here, so FU is 1 and OU is 8; the blank entries keep codes 0 and
	/// 13 without a name.
	/// </summary>
	protected static readonly string[] Names = { "", "FU", "KY", "KE", "GI", "KI", "KA", "HI", "OU", "TO", "NY", "NK", "NG", "", "UM", "RY" };
	/// <summary>
	/// The Guid keeps this instance's save folder apart from every other test's folder.
	/// </summary>
	protected string folder = Path.Combine(Path.GetTempPath(), "gs-" + Guid.NewGuid().ToString("N"));
	protected GamePlayManager view;
	protected MLayer layer { get { return Host.app.m_Layer; } }

	public Game()
	{
		// Set before Build, so the scene built next writes its save files into folder, where the
		// tests look for them.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
		view = Host.Build();
	}
	protected void Run(params string[] commands)
	{
		foreach (string command in commands)
			Host.Command(command);
	}
	protected void Tap(params int[] squares)
	{
		foreach (int square in squares)
			Run("tap ZoomView/SubBack/Board/" + square);
	}
	/// <summary>
	/// Squares are two digits xy, so 76 reads the cell at x=7, y=6.
	/// </summary>
	protected string Cell(int square)
	{
		return Host.Cell(square / 10, square % 10);
	}
	// "OU59 vKI52": pieces by name and square (xy), v for the UP side
	protected static short[] Board(string pieces)
	{
		short[] board = new short[256];
		foreach (string piece in pieces.Split(' '))
		{
			bool up = piece[0] == 'v';
			string p = up ? piece.Substring(1) : piece;
			// The square index is x plus y shifted four bits, so OU59 lands at 5 + 9*16 = 149;
			// 0x80 added to the code marks the UP side.
			board[(p[2] - '0') + ((p[3] - '0') << 4)] = (short)(Array.IndexOf(Names, p.Substring(0, 2)) | (up ? 0x80 : 0));
		}
		return board;
	}
	protected static byte[] Hand(string pieces)
	{
		byte[] hand = new byte[8];
		foreach (string piece in pieces.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			hand[Array.IndexOf(Names, piece)]++;
		return hand;
	}
	// Starts the game from a kifu file with this start position (setting: nUpPlayer, nDownPlayer), moves "59-58 51-52".
	protected void Load(string pieces, int turn = MLayer.SS_DOWN, int upPlayer = 0, int downPlayer = 0, string downHand = "", string upHand = "", string moves = "", bool ended = false)
	{
		MLayer.GameData data = new MLayer.GameData();
		data.setting = new byte[] { (byte)upPlayer, (byte)downPlayer, 0, 1 };
		data.board = Board(pieces);
		data.upDai = Hand(upHand);
		data.downDai = Hand(downHand);
		data.turn = turn;
		data.moves = moves.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
			.SelectMany(m => new short[] { Pos(m.Substring(0, 2)), Pos(m.Substring(3, 2)), 0, 0, 0, 0 }).ToArray();
		data.ended = ended;
		Directory.CreateDirectory(folder);
		using (FileStream stream = File.Create(Path.Combine(folder, "test.dat")))
			new BinaryFormatter().Serialize(stream, data);
		// The file name and the read flag are set before start, so start opens this kifu instead
		// of a new game.
		Run("app m_readKifuName test.dat", "app m_bKifuRead true", "start");
	}
	private static short Pos(string xy)
	{
		return (short)((xy[0] - '0') + ((xy[1] - '0') << 4));
	}
}
