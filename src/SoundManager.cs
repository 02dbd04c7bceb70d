/*
 * Loads four clips from Resources on Awake and plays each through PlayOneShot on an AudioSource it
 * adds to its own object, so overlapping sounds do not cut each other off. Instance is the last
 * one to run Awake, and the play methods need Awake to have run first.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public static SoundManager Instance;

	private AudioSource m_Source;
	private AudioClip m_KomaSE;
	private AudioClip m_OuteSE;
	private AudioClip m_NaruSE;
	private AudioClip m_TsumiSE;

	void Awake()
	{
		Instance = this;
		m_Source = gameObject.AddComponent<AudioSource>();
		m_KomaSE = Resources.Load<AudioClip>("Sounds/koma");
		m_OuteSE = Resources.Load<AudioClip>("Sounds/oute");
		m_NaruSE = Resources.Load<AudioClip>("Sounds/naru");
		m_TsumiSE = Resources.Load<AudioClip>("Sounds/tsumi");
	}
	public void playKomaSE()
	{
		m_Source.PlayOneShot(m_KomaSE);
	}
	public void playOuteSE()
	{
		m_Source.PlayOneShot(m_OuteSE);
	}
	public void playNaruSE()
	{
		m_Source.PlayOneShot(m_NaruSE);
	}
	public void playTsumiSE()
	{
		m_Source.PlayOneShot(m_TsumiSE);
	}
}
