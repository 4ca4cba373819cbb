/*
 * Checks the asset bundle cache and the remote image loaders against files served from a test web
 * root. The first test counts the cache-cleaned log line over two runs that share one data folder,
 * so the second run starts from the version the first one stored. The second points the web root
 * at an empty folder to show that a cached image file answers until it expires. The third checks
 * that flags of the same country share one downloaded sprite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Services
{
	/// <summary>
	/// Asset bundles (BundleManager over the asset-bundle stand-in) and remote images (ImageUtils,
	/// SpritesManager, flags).
	/// </summary>
	public class BundlesAndImagesTests
	{
		[Fact]
		public void BundlesComeFromTheSettingsUrlAndTheirVersionIsKeptFromRunToRun()
		{
			string data;
			int cleaned = 0;
			// Counts the log line for a cache clean. The handler is removed in finally, so it
			// cannot carry over into other tests.
			Application.LogCallback onLog = (condition, trace, type) => { if (condition == "Asset bundle cache cleaned") cleaned++; };
			Application.logMessageReceived += onLog;
			try
			{
				using (var run = ServicesRun.Lobby())
				{
					// The second run reuses this folder, so it sees what this run stored.
					data = run.DataFolder;
					Assert.True(run.Until(() => BundleManager.Instance != null && BundleManager.Instance.IsInitialized));
					// A first run has no stored version, so the cache is cleaned exactly once.
					Assert.Equal(1, cleaned);

					GameObject boat = null;
					Texture2D icon = null;
					BundleManager.Instance.LoadGameObject("vrships-star", "Star", go => boat = go);
					BundleManager.Instance.LoadTexture2D("vrships-star", "icon", tex => icon = tex);
					Assert.True(run.Until(() => boat != null && icon != null, 5f));
					Assert.Equal("Star", boat.name);
					Assert.Equal("icon", icon.name);
					Application.Quit();
				}
				cleaned = 0;
				using (var again = ServicesRun.Lobby(data))
				{
					Assert.True(again.Until(() => BundleManager.Instance != null && BundleManager.Instance.IsInitialized));
					again.Run(1f);
					Assert.Equal(0, cleaned); // the version kept from the first run
					BundleManager.Instance.Setup("https://static.example/inshore/assetBundles/live/7/"); // a new version
					Assert.Equal(1, cleaned);
					Assert.Equal(359945236, PlayerPrefs.GetInt("LastDownloadedBundleVersion")); // the same number in every run
				}
			}
			finally { Application.logMessageReceived -= onLog; }
		}

		[Fact]
		public void ImagesAreKeptInFilesUntilTheyExpire()
		{
			using (var run = ServicesRun.Boot())
			{
				const string logo = "https://static.example/inshore/images/mna/FR.png";
				// The cached file sits in the persistent data folder, named by the 64-bit hash of
				// the URL; the path is rebuilt here to compare its bytes with the served image.
				string file = Path.Combine(Application.persistentDataPath, HashCode.GetInt64HashCode(logo).ToString());
				var image = new GameObject("LeagueIcon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
				ImageUtils.LoadImage(Singleton<SpritesManager>.Instance, logo, image);
				Assert.True(run.Until(() => image.sprite != null, 5f));
				Assert.Equal(128, image.sprite.texture.width);
				Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "web/static.example/inshore/images/mna/FR.png")), File.ReadAllBytes(file));

				// the host no longer has it: the file answers
				string web = Path.Combine(run.DataFolder, "web");
				// An empty host folder as the web root makes every download fail, so the texture
				// can only come from the cached file.
				Directory.CreateDirectory(Path.Combine(web, "static.example"));
				EngineSettings.WebRoot = web;
				var textures = new List<Texture2D>();
				// With shouldCallCallbackOnFailure a failed load still calls back, with null,
				// which the expiry case depends on.
				var options = new ImageLoaderOptions { callback = textures.Add, shouldCallCallbackOnFailure = true };
				ImageUtils.LoadImage(Singleton<SpritesManager>.Instance, logo, null, options);
				Assert.True(run.Until(() => textures.Count == 1, 5f));
				Assert.Equal(96, textures[0].height);

				// 501 hours later the file is too old: it is dropped and asked for again, in vain
				File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddHours(-501));
				ImageUtils.LoadImage(Singleton<SpritesManager>.Instance, logo, null, options);
				Assert.True(run.Until(() => textures.Count == 2, 5f));
				// The second callback is the failed download after the expired file was dropped;
				// textures[0] is still the texture read from the file.
				Assert.Null(textures[1]);
				Assert.False(File.Exists(file));
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void AFlagIsDownloadedOnceForAllItsImagesWithItsPivotInTheMiddle()
		{
			using (var run = ServicesRun.Boot())
			{
				var flags = new List<CountryHelper>();
				// All three requests are made before any download has finished, so the two fr
				// flags test a download shared between them.
				foreach (string country in new[] { "fr", "fr", "zz" })
				{
					var flag = new GameObject("Flag", typeof(RectTransform), typeof(Image)).AddComponent<CountryHelper>();
					flag.SetupCountry(country);
					flags.Add(flag);
				}
				Assert.True(run.Until(() => flags[0].GetComponent<Image>().sprite != null && flags[1].GetComponent<Image>().sprite != null, 5f));
				run.Run(1f);
				Sprite fr = flags[0].GetComponent<Image>().sprite;
				Assert.Same(fr, flags[1].GetComponent<Image>().sprite);
				// The pivot is in pixels at the sprite's centre: 64 wide gives 32, and 21.5 is
				// half of a 43-pixel height.
				Assert.Equal(new Vector2(32f, 21.5f), fr.pivot);
				Assert.Equal(64, fr.texture.width);
				Assert.Equal(CountryHelper.GetFlagUrl("fr"), fr.name);
				Assert.Null(flags[2].GetComponent<Image>().sprite); // no flag for "ZZ": the default sprite (none here)
				Assert.True(flags[2].GetComponent<Image>().enabled);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
