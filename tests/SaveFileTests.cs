/*
 * Saves a hi-score of 1234 and a volume of 0.25 through the running game, then loads sd.bin into a
 * fresh UserData as written, with its last byte flipped, or with its last 12 bytes cut. Volume is
 * set to 0.8 after saving, so reading 0.25 shows the load set it.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The save file: sd.bin as UserData writes and reads it, through the running game.
public class SaveFileTests
{
	static void SaveScoreAndVolume(Session session)
	{
		session.Run(0.5f);
		Game.SetVolume(0.25f);
		Game.GetUserData().SetHiScore(1234);
		Assert.True(Game.GetUserData().Save());
		Game.SetVolume(0.8f);
	}

	static UserData Reload(out bool bLoaded)
	{
		UserData userData = new UserData();
		userData.Initialise();
		bLoaded = userData.Load();
		return userData;
	}

	[Fact]
	public void SavedScoresAndSettingsLoadBack()
	{
		using Session session = new Session();
		SaveScoreAndVolume(session);
		UserData loaded = Reload(out bool bLoaded);
		Assert.True(bLoaded);
		Assert.Equal(1234, loaded.GetHiScore());
		Assert.Equal(0.25f, Game.GetVolume());
	}

	[Fact]
	public void BadEndCheckClearsTheScoresOnly()
	{
		using Session session = new Session();
		SaveScoreAndVolume(session);
		byte[] bytes = File.ReadAllBytes(session.SaveFile);
		// Flipping one bit keeps the length: Load still succeeds, but the hi-score reads 0 while
		// the volume survives.
		bytes[bytes.Length - 1] ^= 1;
		File.WriteAllBytes(session.SaveFile, bytes);
		UserData loaded = Reload(out bool bLoaded);
		Assert.True(bLoaded);
		Assert.Equal(0, loaded.GetHiScore());
		Assert.Equal(0.25f, Game.GetVolume());
	}

	[Fact]
	public void CutFileClearsTheScoresOnly()
	{
		using Session session = new Session();
		SaveScoreAndVolume(session);
		byte[] bytes = File.ReadAllBytes(session.SaveFile);
		// Cut short, Load returns false, yet the volume is still restored.
		File.WriteAllBytes(session.SaveFile, bytes[..(bytes.Length - 12)]);
		UserData loaded = Reload(out bool bLoaded);
		Assert.False(bLoaded);
		Assert.Equal(0, loaded.GetHiScore());
		Assert.Equal(0.25f, Game.GetVolume());
	}
}
