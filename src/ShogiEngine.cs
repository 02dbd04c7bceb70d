/*
 * Declares cdecl P/Invoke bindings to the native ShogiEngine library, plus situation status codes.
 * ConstructEngine returns a handle, which is kept in the static m_nEngine and passed as the first
 * argument, ppe, to every other function. Arrays cross the boundary as SafeArrays. Those marked
 * ref with In and Out send their contents and copy native writes back. Those marked only In are
 * read by the engine, and its changes are not returned.
 */
using System.Runtime.InteropServices;

public class ShogiEngine
{
	/// <summary>
	/// This single static handle is shared by all callers. It stays IntPtr.Zero until the result of
	/// ConstructEngine is stored in it.
	/// </summary>
	static public System.IntPtr m_nEngine;

	//Engine現局面の住処
	public const int SS_OTE_ONOPP = 1;
	/// <summary>
	/// The codes are distinct ints. SS_UTIHU_TUME is the only negative one, so it can be told apart
	/// from the others by its sign.
	/// </summary>
	public const int SS_TUMI_ONOPP = 2;
	public const int SS_TUMI_ONCOM = 3;
	public const int SS_UTIHU_TUME = -2;
	public const int SS_SENITITE = 4;
	public const int SS_JISHOGI = 5;

	// Import functions from the ShogiEngine library
	[DllImport("ShogiEngine", CallingConvention=CallingConvention.Cdecl)]
	 public static extern System.IntPtr  ConstructEngine();
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern void  GetKifuMove(System.IntPtr ppe, int nNum, [MarshalAs(UnmanagedType.SafeArray), In, Out] ref byte[] pMove);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern void  SetKifuMove(System.IntPtr ppe, int nNum, [MarshalAs(UnmanagedType.SafeArray), In, Out] ref byte[] pMove);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern void  FindMove(System.IntPtr ppe, int nComPos);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern void  UpdateBoard(System.IntPtr ppe, [MarshalAs(UnmanagedType.SafeArray), In] short[] pBoard, [MarshalAs(UnmanagedType.SafeArray), In] byte[] pbyUpGetKoma, [MarshalAs(UnmanagedType.SafeArray), In] byte[] pbyDownGetKomaIn, int nCounter, int nType, bool bRotated, int nTurn);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern bool  GetMoves(System.IntPtr ppe,[MarshalAs(UnmanagedType.SafeArray), In, Out] ref short[] pMoveEngine, [MarshalAs(UnmanagedType.SafeArray), In, Out] ref int[] pnResult, int nComPos);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern void  SetComLevel(System.IntPtr ppe, int nLevel);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern int  AddMoveToKifu(System.IntPtr ppe, [MarshalAs(UnmanagedType.SafeArray), In, Out] ref short[] pMove, int  nCounter, [MarshalAs(UnmanagedType.SafeArray), In] short[] nBoard, [MarshalAs(UnmanagedType.SafeArray), In] byte[] nUpDai, [MarshalAs(UnmanagedType.SafeArray), In] byte[] nDownDai, bool bCheckSennitite);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern bool  SetJongJokData(System.IntPtr ppe, [MarshalAs(UnmanagedType.SafeArray), In] byte[] pData, int nLen);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
     public static extern int GetEngineThinkProgress(System.IntPtr ppe);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
     public static extern int GetSituation(System.IntPtr ppe, int nLevel, int nComPos);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern int  DeleteEngine(System.IntPtr ppe);
	[DllImport("ShogiEngine",CallingConvention=CallingConvention.Cdecl)]
	 public static extern void  SetJosekiMode(System.IntPtr ppe, int nMode);
	[DllImport("ShogiEngine", CallingConvention=CallingConvention.Cdecl)]
	 public static extern int  CheckTsumi(System.IntPtr ppe);
}
