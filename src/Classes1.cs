/*
 * Plain data records: a fixed-layout move record of six short fields, a two-float point, and a
 * four-byte play-settings record. MOVE and CGPoint zero every field through ResetVal, so one
 * instance can be reused.
 */
using UnityEngine;
using System.Runtime.InteropServices;

#region Library
/// <summary>
/// Sequential layout keeps the six shorts in declaration order, so a marshalled copy matches a
/// native struct with the same field order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class MOVE
{
	public short nSrcPos;
	public short nDstPos;
	public short nNaru;
	public short nSrcKind;
	public short nDstKind;
	public short nProperty;

	public MOVE()
	{
	}
	public void ResetVal()
	{
		nSrcPos = 0;
		nDstPos = 0;
		nNaru = 0;
		nSrcKind = 0;
		nDstKind = 0;
		nProperty = 0;
	}
}
public class CGPoint
{
	public float x;
	public float y;
	public CGPoint()
	{
		x = 0.0f;
		y = 0.0f;
	}
	public CGPoint(float newx, float newy)
	{
		x = newx;
		y = newy;
	}
	public void ResetVal()
	{
		x = 0.0f;
		y = 0.0f;
	}
}
public class PLAY_SETTING
{
	public byte nUpPlayer;
	public byte nDownPlayer;
	public byte nTeaiHatu;
	public byte nComLevel;
}
#endregion
