using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 14: the menu's settings take effect and come back from sd.bin.
public class SettingsTests
{
	[Fact]
	public void MenuSettingsTakeEffectAndLoadBack()
	{
		string data;
		using (Session session = new Session(5))
		{
			data = session.DataPath;
			session.Drive();
			session.Run(2.0f);
			session.CrashAhead();
			session.Run(0.5f);
			Assert.True(session.Game.GetWorldMesh().GetObjectCount() > 0);

			session.Click("menu_button");
			session.Find<Slider>("Volume").value = 0.3f;
			session.Find<Slider>("Music").value = 0.5f;
			session.Click("VFX");
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.Equal(0, session.Game.GetWorldMesh().GetObjectCount());
			Vector3 respawn = session.Game.GetWorld().GetRespawnTransform().position;
			session.RunUntil(() => (session.Player.GetPosition() - respawn).magnitude < 1.0f, 2.0f, "move to the respawn point");
			session.Click("Recording");
			session.Run(0.1f);
			Assert.Equal("0.3", session.Find<Text>("VolumeValue").text);
			session.Click("menu_button");
			Assert.Equal(0.3f, Game.GetVolume());
			Assert.Equal(0.5f, session.Game.m_musicSource.volume);
			Assert.False(session.Game.IsUserRecordingEnabled());
		}
		using Session next = new Session(5, data);
		next.Run(0.5f);
		Assert.Equal(0.3f, Game.GetVolume());
		Assert.Equal(0.5f, Game.GetMusicVolume());
		Assert.False(Game.IsVFXOn());
		Assert.False(next.Game.IsUserRecordingEnabled());
		next.FlyIn();
		next.Click("menu_button");
		Assert.False(next.Find<Toggle>("VFX").isOn);
		Assert.False(next.Find<Toggle>("Recording").isOn);
	}

	// sd.bin's records as UserData writes them: each character XORed with a running key.
	sealed class SaveWriter
	{
		readonly BinaryWriter m_writer;
		int m_nKey = 149;

		public SaveWriter(Stream stream)
		{
			m_writer = new BinaryWriter(stream);
		}

		char Char(int c)
		{
			int run = m_nKey;
			m_nKey = (m_nKey + c) & 0xff;
			return (char)(c ^ run);
		}

		public SaveWriter Tag(string s)
		{
			char[] chars = new char[s.Length];
			for (int i = 0; i < s.Length; i++)
			{
				chars[i] = Char(s[i]);
			}
			m_writer.Write(new string(chars));
			return this;
		}

		public SaveWriter Int(int n)
		{
			uint u = 0;
			for (int shift = 24; shift >= 0; shift -= 8)
			{
				u |= (uint)Char((n >> shift) & 0xff) << shift;
			}
			m_writer.Write(u);
			return this;
		}

		public void End()
		{
			Tag("end");
			m_writer.Write((char)(m_nKey ^ 0x5d));
			m_writer.Flush();
		}
	}

	static void WriteSave(string path, bool bUnknownRecord)
	{
		using FileStream file = new FileStream(path, FileMode.Create);
		SaveWriter save = new SaveWriter(file).Tag("wwsd").Int(1).Tag("hsl").Int(3).Int(700).Int(700).Int(700).Tag("vol").Int(250);
		if (bUnknownRecord)
		{
			save.Tag("bonus").Int(5);
		}
		save.Tag("music").Int(500).End();
	}

	[Fact]
	public void UnknownRecordClearsTheScoresAndStopsTheLoad()
	{
		using Session session = new Session(2);
		session.Run(0.5f);
		WriteSave(session.SaveFile, false);
		UserData good = new UserData();
		good.Initialise();
		Assert.True(good.Load());
		Assert.Equal(700, good.GetHiScore());
		Assert.Equal(0.5f, Game.GetMusicVolume());

		Game.SetMusicVolume(1.0f);
		WriteSave(session.SaveFile, true);
		UserData bad = new UserData();
		bad.Initialise();
		bad.Load();
		Assert.Equal(0, bad.GetHiScore());
		Assert.Equal(0.25f, Game.GetVolume());
		Assert.Equal(1.0f, Game.GetMusicVolume());
	}
}
