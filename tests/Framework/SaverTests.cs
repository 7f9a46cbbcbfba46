/*
 * Tests of the file savers. Each of the JSON, binary and encrypted-JSON savers is round-tripped
 * through the Savers theory data. Single tests cover three cases: the fallback from a damaged JSON
 * file, the binary saver refusing a foreign type, and the encrypted file needing its key file.
 * Files land in the per-test folder that EngineTest sets as the persistent data path. They are
 * named after the saved type's full name with ".ff", which is how the tests find and tamper with
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using quarefen.core;
using quarefen.saver;
using UnityEngine;
using Xunit;

public class SaverTests : EngineTest
{
	[Serializable]
	public class Progress
	{
		public int gold;
		public string name;
		public List<int> scores = new List<int>();
	}

	[Serializable]
	public class Note
	{
		/// <summary>
		/// Static flag set by the OnDeserialized callback, so the test can tell whether
		/// BinaryFormatter ever built a Note.
		/// </summary>
		public static bool read;
		[System.Runtime.Serialization.OnDeserialized]
		void Read(System.Runtime.Serialization.StreamingContext context) { read = true; }
	}

	static Progress Load(Saver<Progress> saver)
	{
		// The callback is expected to run before saver.Load returns. A failure, or a callback that
		// never came, both give null.
		Progress loaded = null;
		bool ok = false;
		saver.Load(AgentManager.GetAgent(), (success, data) => { ok = success; loaded = data; });
		return ok ? loaded : null;
	}

	public static IEnumerable<object[]> Savers()
	{
		yield return new object[] { new JsonFileSaver<Progress>() };
		yield return new object[] { new BinaryFileSaver<Progress>() };
		yield return new object[] { new EncryptedJsonFileSaver<Progress>() };
	}

	[Theory]
	[MemberData(nameof(Savers))]
	public void EachSaverReadsBackWhatItWrote(Saver<Progress> saver)
	{
		bool saved = false;
		// The save callback is also read synchronously: saved is checked only after loading.
		saver.Save(AgentManager.GetAgent(), new Progress { gold = 42, name = "fluffy", scores = { 3, 7 } }, ok => saved = ok);

		var loaded = Load(saver);
		Assert.True(saved);
		Assert.Equal(42, loaded.gold);
		Assert.Equal("fluffy", loaded.name);
		Assert.Equal(new[] { 3, 7 }, loaded.scores);
	}

	[Fact]
	public void DamagedMainFileFallsBackToThePreviousSave()
	{
		var saver = new JsonFileSaver<Progress>();
		saver.Save(AgentManager.GetAgent(), new Progress { gold = 1 }, _ => { });
		saver.Save(AgentManager.GetAgent(), new Progress { gold = 2 }, _ => { });
		// After two saves, the main file is overwritten with broken JSON. Loading must return gold
		// 1, the save before the last one.
		File.WriteAllText(Path.Combine(dataPath, typeof(Progress).FullName + ".ff"), "{ not json");

		Assert.Equal(1, Load(saver).gold);
	}

	[Fact]
	public void BinarySaveReadsNoTypeItDoesNotHold()
	{
		// A Note is written where a Progress is expected.
		using (var file = File.Create(Path.Combine(dataPath, typeof(Progress).FullName + ".ff")))
			new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, new Note());
		// The flag is reset so that only this load can set it.
		Note.read = false;

		Assert.Null(Load(new BinaryFileSaver<Progress>()));
		Assert.False(Note.read);
	}

	[Fact]
	public void EncryptedSaveIsUnreadableWithoutItsKeyFile()
	{
		var saver = new EncryptedJsonFileSaver<Progress>();
		saver.Save(AgentManager.GetAgent(), new Progress { gold = 5 }, _ => { });
		// The encrypted file must not show the field name in plain text.
		Assert.DoesNotContain("gold", File.ReadAllText(Path.Combine(dataPath, typeof(Progress).FullName + ".ff")));

		// Deleting the key files, found by their .crkey extension, must make the save unreadable.
		foreach (var key in Directory.GetFiles(dataPath, "*.crkey")) File.Delete(key);

		Assert.Null(Load(saver));
	}
}
