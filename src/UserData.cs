/*
 * Holds the player's persistent data (per-world high scores, purchase flags and several settings)
 * and reads and writes it to a binary file under the persistent data path. Each value follows a
 * short tag and passes through a running-key XOR stream in which ReadChar mirrors WriteChar, so
 * reader and writer must handle exactly the same characters in the same order from the same
 * starting key. A check value at the end, derived from the final key, lets Load reject a file
 * whose bytes do not reproduce that key. Initialise must run before Load for high scores to be
 * read.
 */
using UnityEngine;
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

public class UserData
{
	public const int k_nPlatformLoginInitialise		= 0;
	public const int k_nPlatformLoginAccepted		= 1;
	public const int k_nPlatformLoginCancelled		= 2;

	/// <summary>
	/// Null until Initialise runs with at least one world; every high-score path checks for null
	/// first.
	/// </summary>
	public PInt[	]m_hiScoreList;
	private const int	k_nVersion	= 1;

	private const int	k_nKey		= 149;
	/// <summary>
	/// Running key shared by the Read and Write helpers; each worker resets it to k_nKey so both
	/// sides start in step.
	/// </summary>
	private int			m_nKey;

	public PFloat		m_fScore		= new PFloat( 0.0f );
	public PInt			m_nAdMessageShown	= new PInt( 0 );
	public PInt			m_nFrameRateTestComplete	= new PInt( 0 );
	public PInt			m_nControlTipsShown	= new PInt( 0 );
	public PInt			m_nPlatformAutoLogin	= new PInt( k_nPlatformLoginInitialise );

	private bool		m_bHasAttemptedLoad	= false;

	private Dictionary< string, PInt >	m_iap = new Dictionary< string, PInt >();

	// for testing file save writes
	private const string k_testString				= "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ`1234567890-=~!@#$%^&*()_+[]\\{}|;\':\",./<>? ";
	private const int k_testInt						= 1234;
	private const float k_testFloat					= 1234.567f;


	public UserData()
	{
		m_fScore.Set( 0.0f );
		m_nAdMessageShown.Set( 0 );
		m_nFrameRateTestComplete.Set( 0 );
		m_nControlTipsShown.Set( 0 );
	}


	public void	Initialise()
	{
		int		nWorldCount	= Game.GetInstance().GetWorldInfoCount();

		if ( nWorldCount > 0 )
		{
			// One entry per world, indexed by world id; GetHiScore, SetHiScore and the load loop
			// all bounds-check against this length.
			m_hiScoreList	= new PInt[ nWorldCount ];
			for ( int nIndex = 0; nIndex < nWorldCount; nIndex++ )
			{
				m_hiScoreList[ nIndex ]	= new PInt( 0 );
			}
		}
	}


	/// <summary>
	/// Clears only high scores and the current score; purchase flags and settings are kept.
	/// </summary>
	public void	RevokeData()
	{
		int		nWorldCount	= Game.GetInstance().GetWorldInfoCount();

		if ( nWorldCount > 0 && m_hiScoreList != null )
		{
			for ( int nIndex = 0; nIndex < nWorldCount; nIndex++ )
			{
				if ( m_hiScoreList[ nIndex ] != null )
				{
					m_hiScoreList[ nIndex ].Set( 0 );
				}
			}
		}

		m_fScore.Set( 0.0f );
	}


	/// <summary>
	/// Stores 1 or 0 for the key, replacing any earlier value, so a purchase can also be switched
	/// off.
	/// </summary>
	public void	AddIAP( string iap, bool enable )
	{
		if ( m_iap.ContainsKey( iap ) )
		{
			if ( enable )
			{
				m_iap[iap].Set( 1 );
			}
			else
			{
				m_iap[iap].Set( 0 );
			}
		}
		else
		{
			if ( enable )
			{
				m_iap.Add( iap, new PInt( 1 ) );
			}
			else
			{
				m_iap.Add( iap, new PInt( 0 ) );
			}
		}
	}


	// has iap key
	public bool	HasIAP( string iap )
	{
		// Only a stored value of exactly 1 counts as owned.
		if ( m_iap.ContainsKey( iap ) && m_iap[iap].Get() == 1)
		{
			return true;
		}

		return false;
	}


	// has any value - 1
	public bool	HasAnyIAP()
	{
		if ( m_iap.Count <= 0 )
		{
			return false;
		}

		foreach( KeyValuePair<string, PInt> kv in m_iap )    
		{
			if ( kv.Value.Get() == 1 )
			{
				return true;
			}
		}

		return false;
	}


	public int	GetHiScore()
	{
		if ( m_hiScoreList == null )
		{
			return 0;
		}

		int	nWorldId	= Game.GetInstance().GetWorld().GetWorldInfo().GetId();
		
		if ( nWorldId >= 0 && nWorldId < m_hiScoreList.Length )
		{
			return m_hiScoreList[ nWorldId ].Get();
		}

		return 0;
	}


	public void SetHiScore( float nScore )
	{
		if ( m_hiScoreList == null )
		{
			return;
		}

		int	nWorldId	= Game.GetInstance().GetWorld().GetWorldInfo().GetId();
		
		if ( nWorldId >= 0 && nWorldId < m_hiScoreList.Length )
		{
			// add score to hi score list
			if ( nScore > m_hiScoreList[ nWorldId ].Get() )
			{
				m_hiScoreList[ nWorldId ].Set( nScore );
			}
		}
	}

	private char ReadChar( char c )
	{
		// XORs with the key, then advances the key by the decoded value mod 256. Example: key 149
		// and input 148 give 1, and the key becomes 150.
		char nValue	= ( char )( c ^ m_nKey );
		m_nKey	+= nValue;
		m_nKey	&= 0xff;

		return nValue;
	}

	private int ReadInt( uint uc )
	{
		// Bytes are processed high to low, the same order WriteInt uses, so the key advances
		// identically on both sides.
		char c0 = ReadChar( ( char )( uc >> 24 ) );
		char c1 = ReadChar( ( char )( ( uc >> 16 ) & 0xff ) );
		char c2 = ReadChar( ( char )( ( uc >> 8 ) & 0xff ) );
		char c3 = ReadChar( ( char )( ( uc >> 0 ) & 0xff ) );

		return ( c0 << 24 ) | ( c1 << 16 ) | ( c2 << 8 ) | ( c3 );
	}


	private float ReadFloat( uint f )
	{
		// Floats are stored as thousandths: 0.75 arrives as 750 and becomes 0.75.
		return ( float )ReadInt( f ) / 1000.0f;
	}


	private string ReadString( string s )
	{
		string result	= string.Empty;

		for ( int i = 0; i < s.Length; i++ )
		{
			result += ReadChar( s[ i ] );
		}

		return result;
	}






	private char WriteChar( char c )
	{
		// Encodes with the key from before the update, then advances it by the plain value.
		// Example: key 149 and value 1 give 148, and the key becomes 150, which ReadChar reverses.
		int run	= m_nKey;
		m_nKey	+= c;
		m_nKey	&= 0xff;

		return ( char )( c ^ run );
	}


	private uint WriteInt( int c )
	{
		uint n	= ( uint )c;
		char c0	= WriteChar( ( char )( n >> 24 ) );
		char c1	= WriteChar( ( char )( ( n >> 16 ) & 0xff ) );
		char c2	= WriteChar( ( char )( ( n >> 8 ) & 0xff ) );
		char c3	= WriteChar( ( char )( ( n >> 0 ) & 0xff ) );

		return ( ( uint )c0 << 24 ) | ( ( uint )c1 << 16 ) | ( ( uint )c2 << 8 ) | ( uint )c3;
	}


	private uint WriteFloat( float f )
	{
		// Truncates toward zero at three decimals, so 0.7505 is stored as 750.
		int val		= ( int )( f * 1000.0f );
		return WriteInt( val );
	}


	private string WriteString( string s )
	{
		string result	= string.Empty;

		for ( int i = 0; i < s.Length; i++ )
		{
			result += WriteChar( s[ i ] );
		}

		return result;
	}






	public bool Load()
	{
		s_fileMutex.WaitOne();
		// m_bHasAttemptedLoad is set whether or not loading succeeds, which unlocks Save.
		bool	bRet = LoadWorker();
		m_bHasAttemptedLoad	= true;
		s_fileMutex.ReleaseMutex();
		return bRet;
	}


	/// <summary>
	/// Static, so Load and Save on any UserData instance are serialised against each other.
	/// </summary>
	static Mutex s_fileMutex	= new Mutex();
	
	private bool LoadWorker()
	{
		string	pathToSaveDataFile		= Application.persistentDataPath + "/sd.bin";
		
		bool	bDataValid				= false;
		m_nKey = k_nKey;

		BinaryReader binReader			= null;
		
		try
		{
			binReader = new BinaryReader( new FileStream( pathToSaveDataFile, FileMode.Open ) );
		}
		catch( Exception )
		{
			// A missing or unopenable file returns false and leaves every value at its default.
			return false;
		}

		int		nValue	= 0;
		float	fValue	= 0;

		try
		{
			string temp = ReadString( binReader.ReadString() );
			// A wrong header or version returns false without calling RevokeData.
			if( temp != "wwsd")
			{
				binReader.Close();
				return false;
			}

			int version = ReadInt( binReader.ReadUInt32() );
			if( version != k_nVersion )
			{
				binReader.Close();
				return false;
			}

			bool	bEOF	= false;
			// Tags are matched by name, so sections can appear in any order; the loop ends only at
			// the end tag or when reading throws.
			while( !bEOF )
			{
				temp = ReadString( binReader.ReadString() );
				if ( temp == "hsl" )
				{
					int n = ReadInt( binReader.ReadUInt32() );

					if ( m_hiScoreList != null )
					{
						int		nMax	= m_hiScoreList.Length;
						// Reads all n stored values even when the list is shorter, keeping the
						// stream and key aligned; values beyond the list are dropped.
						for ( int nIndex = 0; nIndex < n; nIndex++ )
						{
							nValue = ReadInt( binReader.ReadUInt32() );
							
							if ( nIndex < nMax )
							{
								m_hiScoreList[ nIndex ].Set( nValue );
							}
						}
					}

				}
				else if( temp == "vol" )
				{
					fValue	= ReadFloat( binReader.ReadUInt32() );
					if ( fValue >= 0.0f && fValue <= 1.0f )
					{
						Game.SetVolume( fValue );
					}
				}
				else if( temp == "music" )
				{
					fValue	= ReadFloat( binReader.ReadUInt32() );
					if ( fValue >= 0.0f && fValue <= 1.0f )
					{
						Game.SetMusicVolume( fValue );
					}
				}
				else if ( temp == "shfl" )
				{
					// The value is discarded, but reading it still advances the key as writing it
					// did.
					nValue	= ReadChar( binReader.ReadChar() );
				}
				else if ( temp == "ams" )
				{
					nValue	= ReadChar( binReader.ReadChar() );
					m_nAdMessageShown.Set( nValue );
				}
				else if ( temp == "crnk" )
				{
					nValue	= ReadInt( binReader.ReadUInt32() );
					
					ChallengeManager.SetRank( nValue );
				}
				else if ( temp == "iap" )
				{
					nValue	= ReadInt( binReader.ReadUInt32() );

					for ( int i = 0; i < nValue; i++ )
					{
						string	iap	= ReadString( binReader.ReadString() );
						int		nValueB	= ReadChar( binReader.ReadChar() );

						if ( nValueB == 1)
						{
							AddIAP( iap, true );
						}
						else
						{
							AddIAP( iap, false );
						}
					}
				}
				else if ( temp == "vfx" )
				{
					nValue	= ReadInt( binReader.ReadUInt32() );
					
					if ( nValue == 0 )
					{
						Game.SetVFX( false );
					}
					else
					{
						Game.SetVFX( true );
					}
				}
				else if ( temp == "replay" )
				{
					nValue	= ReadInt( binReader.ReadUInt32() );
					
					if ( Game.GetInstance() != null )
					{
						if ( nValue == 0 )
						{
							Game.GetInstance().SetUserRecordingEnabled( false );
						}
						else
						{
							Game.GetInstance().SetUserRecordingEnabled( true );
						}
					}
				}
				else if ( temp == "frt" )
				{
					
					nValue	= ReadInt( binReader.ReadUInt32() );
					
					if ( nValue == 0 )
					{
						m_nFrameRateTestComplete.Set( 0 );
					}
					else
					{
						m_nFrameRateTestComplete.Set( 1 );
					}
				}
				else if ( temp == "cts" )
				{
					nValue	= ReadInt( binReader.ReadUInt32() );
					
					if ( nValue == 0 )
					{
						m_nControlTipsShown.Set( 0 );
					}
					else
					{
						m_nControlTipsShown.Set( 1 );
					}
				}
				else if ( temp == "psl" )
				{
					nValue	= ReadInt( binReader.ReadUInt32() );
					
					if ( nValue == k_nPlatformLoginAccepted || nValue == k_nPlatformLoginCancelled )
					{
						m_nPlatformAutoLogin.Set( nValue );
					}
					else
					{
						m_nPlatformAutoLogin.Set( k_nPlatformLoginInitialise );
					}
				}





				else if ( temp == "teststring" )
				{
					temp = ReadString( binReader.ReadString() );
					if( temp == k_testString )
					{
						Debug.Log("String test passed");
					}
					else
					{
						Debug.Log("String test failed\n"+k_testString+"\n"+temp);
					}
				}
				
				else if ( temp == "testint" )
				{
					nValue = ReadInt( binReader.ReadUInt32() );
					if( nValue == k_testInt )
					{
						Debug.Log("Int test passed");
					}
					else
					{
						Debug.Log("Int test failed\n"+k_testInt+"\n"+nValue);
					}
				}

				else if ( temp == "testfloat" )
				{
					fValue = ReadFloat( binReader.ReadUInt32() );
					if( fValue == k_testFloat )
					{
						Debug.Log("Float test passed");
					}
					else
					{
						Debug.Log("Float test failed\n"+k_testFloat+"\n"+fValue);
					}
				}

				
				else if ( temp == "end" )
				{

					// The check character is stored without the key applied, only XORed with a
					// constant; it must equal the key after every earlier character has been read.
					int key = (int)binReader.ReadChar() ^ 0x5d;

					if( key != m_nKey)
					{
						RevokeData();
					}
					else
					{
						// Only a matching key marks the data valid; otherwise RevokeData clears
						// the scores, but the loaded settings and purchases stay.
						bDataValid = true;
					}

					bEOF = true;
				}
			}
		}
		catch( Exception )
		{
			binReader.Close();
			// Any read failure, including reaching end of file before the end tag, clears scores
			// and returns false.
			RevokeData();
			return false;
		}

		binReader.Close();
		
		if( !bDataValid )
		{
			RevokeData();
		}

		// Returns true whenever the end of the stream is read cleanly, even if RevokeData ran
		// because the check value did not match.
		return true;
	}
	
	public bool Save()
	{
		// Refuses until Load has run once, so the file is not overwritten before it has been read.
		if ( !m_bHasAttemptedLoad )
		{
			return false;
		}

		s_fileMutex.WaitOne();
		bool	bRet = SaveWorker();
		s_fileMutex.ReleaseMutex();
		return bRet;
	}
	
	private bool SaveWorker()
	{
		string	pathToSaveDataFile	= Application.persistentDataPath + "/sd.bin";

		m_nKey = k_nKey;

		BinaryWriter binWriter	= null;

		try
		{
			// FileMode.Create truncates an existing file, so a failure partway leaves an
			// incomplete file.
			binWriter = new BinaryWriter( new FileStream( pathToSaveDataFile, FileMode.Create ) );
		}
		catch( Exception )
		{
			return false;
		}
		
		try
		{
			binWriter.Write( WriteString( "wwsd" ) );
			binWriter.Write( WriteInt( k_nVersion ) );
			
			binWriter.Write( WriteString( "shfl" ) );
			// A random value near the start changes the key for everything that follows, so
			// identical data encodes differently on each save.
			binWriter.Write( WriteChar( ( char )( ushort )UnityEngine.Random.Range( 1.0f, 255.0f ) ) );
			
			binWriter.Write( WriteString( "hsl" ) );
			if ( m_hiScoreList == null )
			{
				binWriter.Write( WriteInt( 0 ) );
			}
			else
			{
				binWriter.Write( WriteInt( m_hiScoreList.Length ) );
				for ( int nIndex = 0; nIndex < m_hiScoreList.Length; nIndex++ )
				{
					binWriter.Write( WriteInt( m_hiScoreList[ nIndex ].Get() ) );
				}
			}

			binWriter.Write( WriteString( "vol" ) );
			binWriter.Write( WriteFloat( Game.GetVolume() ) );

			binWriter.Write( WriteString( "music" ) );
			binWriter.Write( WriteFloat( Game.GetMusicVolume() ) );

			binWriter.Write( WriteString( "ams" ) );
			binWriter.Write( WriteChar( ( char )m_nAdMessageShown.Get() ) );

			binWriter.Write( WriteString( "crnk" ) );
			binWriter.Write( WriteInt( ChallengeManager.GetRank() ) );

			binWriter.Write( WriteString( "iap" ) );
			{
				binWriter.Write( WriteInt( m_iap.Count ) );
				foreach( KeyValuePair<string, PInt> kv in m_iap )    
				{
					binWriter.Write( WriteString( kv.Key ) );
					binWriter.Write( WriteChar( ( char )kv.Value.Get() ) );
				}
			}

			binWriter.Write( WriteString( "vfx" ) );
			if ( Game.IsVFXOn() )
			{
				binWriter.Write( WriteInt( 1 ) );
			}
			else
			{
				binWriter.Write( WriteInt( 0 ) );
			}

			
			// The replay section is written only while a Game instance exists; the reader's
			// matching tag is optional because sections are found by name.
			if ( Game.GetInstance() != null )
			{
				binWriter.Write( WriteString( "replay" ) );
				
				if ( Game.GetInstance().IsUserRecordingEnabled() )
				{
					binWriter.Write( WriteInt( 1 ) );
				}
				else
				{
					binWriter.Write( WriteInt( 0 ) );
				}
			}
			
			binWriter.Write( WriteString( "frt" ) );
			binWriter.Write( WriteInt( m_nFrameRateTestComplete.Get() ) );

			binWriter.Write( WriteString( "cts" ) );
			binWriter.Write( WriteInt( m_nControlTipsShown.Get() ) );
			

			binWriter.Write( WriteString( "psl" ) );
			binWriter.Write( WriteInt( m_nPlatformAutoLogin.Get() ) );



			binWriter.Write( WriteString( "end" ) );
			// Written raw with the constant and without advancing the key, matching the reader's
			// check on the end tag.
			binWriter.Write( ( char )( m_nKey ^ 0x5d ) );
		}
		catch( Exception )
		{
			binWriter.Close();
			return false;
		}
		
		binWriter.Close();

		return true;
	}



}
