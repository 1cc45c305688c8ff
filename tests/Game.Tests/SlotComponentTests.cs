/*
 * Tests slot-scene components one at a time inside a reset test world. Each test calls
 * TestWorld.Reset, enters the slot level through InSlotScene, builds parts with Make, advances
 * simulated time with Run or Frame, then checks visible state, audio counts and log messages, and
 * calls TestWorld.NoErrors. The static helpers keep no state of their own. They read the scene
 * through Object.FindObjectsOfType and the audio manager singleton, so Playing and OneShots count
 * everything the test has started so far. Order matters: Reset comes before the level load, the
 * level before the components, and time must advance before delayed effects appear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class SlotComponentTests
{
	/// <summary>
	/// Creates a fresh GameObject named after the component type, parents it (a null parent leaves
	/// it at the scene root) and adds T. The name matters because Find looks objects up by name, as
	/// with Find("PachinkoHitSound") and Find("PlayAudioScript").
	/// </summary>
	static T Make<T>(Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.SetParent(parent);
		return go.AddComponent<T>();
	}

	// The game's loading start, then the slot scene (no lobby scene is built).
	static void InSlotScene()
	{
		EngineLoop.SceneLoader = null;
		GameStateMachine.Instance.TransitionTo(new InitLoadingGameState());
		Application.LoadLevel("Slot");
	}

	/// <summary>
	/// Loaded again on each access. The audio manager reports this clip as 10 seconds long (Play
	/// returns 10f for it), and several durations below are traced from that length.
	/// </summary>
	static AudioClip Clip => Resources.Load<AudioClip>("Audio/CreditRoll_MusicLoop");
	/// <summary>
	/// Counts only playing sources named LoopingAudioSource, which are the extra sources a delayed
	/// or looping play uses. Plays on the manager's own source are counted by OneShots instead.
	/// </summary>
	static int Playing => Object.FindObjectsOfType<AudioSource>().Count(s => s.name == "LoopingAudioSource" && s.isPlaying);
	/// <summary>
	/// A running total on the manager's shared source that is never reset within a test, so the
	/// asserts expect cumulative values such as 3 and then 4.
	/// </summary>
	static int OneShots => SlotsAudioManager.Instance.GetComponent<AudioSource>().OneShotCount;
	/// <summary>
	/// SingleOrDefault throws when two transforms share a name, so a looked-up name must be unique
	/// at that moment. A null result is used to prove an object was destroyed.
	/// </summary>
	static Transform Find(string name) => Object.FindObjectsOfType<Transform>().SingleOrDefault(t => t.name == name);
	/// <summary>
	/// Uses activeSelf, so a component counts as on even when a parent is inactive.
	/// </summary>
	static bool On(Component c) => c.gameObject.activeSelf;
	static void Run(float seconds) => EngineLoop.Run(seconds);
	static void Frame() => EngineLoop.RunFrames(1);

	/// <summary>
	/// An epic win raises the Big, Mega and Epic banners in turn about 1.5 s apart, calls the
	/// callback and plays one one-shot per banner, then clears them. A second win shows the
	/// five-of-a-kind banner and is cancelled.
	/// </summary>
	[Fact]
	public void BigWinDropsEachBannerInTurnAndClearsTheLast()
	{
		TestWorld.Reset();
		InSlotScene();
		BigWin win = Make<BigWin>();
		// The chained assignment gives all four tiers the same one-clip list, so whichever tier
		// plays, its audio is Clip.
		win.BigAudio = win.MegaAudio = win.EpicAudio = win.FiveOfAKindAudio = new List<AudioClip> { Clip };
		int hits = 0;
		float music = -1;
		// The variable starts at -1, so the check for 10f proves the event fired and reported the
		// clip's full length.
		win.OnMusicPlayed += length => music = length;
		// The stats heartbeat is counted as soon as FireBigWin is called, before any time has
		// passed.
		win.FireBigWin(6f, BigWinType.EpicWin, () => hits++);
		Assert.Equal(1, StatsManager.Instance.Heartbeat["EpicWin"][string.Empty]);
		Run(0.3f);
		Assert.True(On(win.Big) && hits == 1 && music == 10f && Playing == 1);
		// Each further 1.5 s raises the next tier. After Epic there have been three callbacks and
		// three one-shots.
		Run(1.5f);
		Assert.True(On(win.Mega) && hits == 2);
		Run(1.5f);
		Assert.True(On(win.Epic) && hits == 3 && OneShots == 3);
		// At 1.8 s after Epic, the lower banners and the looping music are gone and the winning
		// text's _Amount shader value has risen above zero, while Epic is still shown.
		Run(1.8f);
		Assert.False(On(win.Big) || On(win.Mega) || Playing > 0);
		Assert.True(win.WinningText.GetComponent<Renderer>().material.GetFloat("_Amount") > 0);
		// Epic clears after 0.3 + 1.5 + 1.5 + 1.8 + 1.3 = 6.4 s, just past the 6 s passed to
		// FireBigWin.
		Run(1.3f);
		Assert.False(On(win.Epic));

		// A null callback is accepted. The five-of-a-kind banner adds a fourth one-shot.
		win.FireBigWin(6f, BigWinType.FiveOfAKind, null);
		Run(0.5f);
		Assert.True(On(win.FiveOfAKind) && OneShots == 4);
		// After the cancel, waiting the full 6 s leaves the banner off.
		win.CancelBigWin();
		Run(6f);
		Assert.False(On(win.FiveOfAKind));
		bool shaken = false;
		win.OnShakeScreen += () => shaken = true;
		// RaiseShake calls the OnShakeScreen subscribers at once, with no frame needed.
		win.RaiseShake();
		Assert.True(shaken);
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Builds a wheel view with eight payout labels parented under WheelSprite, so their world
	/// positions turn with the wheel, which Spin relies on. One frame then runs so the view's
	/// first-frame setup takes place before a test drives it.
	/// </summary>
	static MegaWheelBonusView MakeWheel()
	{
		MegaWheelBonusView view = Make<MegaWheelBonusView>();
		view.ConfigName = "MegaWheelConfig";
		view.PayoutText = Enumerable.Range(0, 8).Select(i => Make<tk2dTextMesh>(view.WheelSprite.transform)).ToArray();
		view.SpinSound.clip = view.DialogSound.clip = Clip;
		view.WedgeArt = Make<tk2dSprite>(view.WinDialog.transform);
		Frame();
		return view;
	}

	// Spins; returns the slice under the pointer at the top (the highest label).
	static int Spin(MegaWheelBonusView view)
	{
		// Two seconds pass before the click so the wheel is ready, and eight seconds after it so
		// the spin has stopped.
		Run(2f);
		view.SpinButton.Click();
		Run(8f);
		Assert.Contains(Debug.Messages, m => m.StartsWith("[Log] MT - Stopped"));
		Assert.DoesNotContain(Debug.Messages, m => m.Contains("We have a problem"));
		// Clearing the log means the next spin's checks see only that spin's own messages.
		Debug.Messages.Clear();
		// The label with the largest world y sits under the top pointer. For example, if label 3
		// is highest, the result is 3.
		return Array.IndexOf(view.PayoutText, view.PayoutText.OrderBy(t => t.transform.position.y).Last());
	}

	/// <summary>
	/// With a bet of 20, the round picks its winnings at Start, spins to the slice whose multiplier
	/// times 20 equals them, shows the win dialog and pays only after the dialog's time has run
	/// out.
	/// </summary>
	[Fact]
	public void MegaWheelRoundSpinsToTheStopSliceShowsTheWinAndPaysIt()
	{
		TestWorld.Reset();
		InSlotScene();
		MegaWheelBonusView view = MakeWheel();
		double credits = TestWorld.User.Credits;
		Resource paid = null;
		view.StateMachine.OnBonusComplete += r => paid = r;
		view.StateMachine.Start(20);
		Assert.Equal(-500f, view.transform.localPosition.y, 1);
		Assert.True(view.PayoutText[1].text == "2\n5" && !On(view.GrandJackpotSlice));
		// The amount is fixed at Start, before any spin.
		double amount = view.StateMachine.Winnings.Count;
		MegaWheelConfig config = MegaWheelConfig.FromFile(File.OpenRead(Path.Combine(Resources.Root, "MegaWheelConfig.json")));
		// Finds the payout whose multiplier times the bet of 20 equals the amount. For example, an
		// amount of 500 gives multiplier 25. Single throws if two payouts match.
		MegaWheelPayout payout = config.Payouts.Single(p => p.Multiplier * 20 == amount);
		Assert.Equal(config.Payouts.IndexOf(payout), Spin(view));

		Run(1.6f);
		// At 1.6 s after the stop, the regular win layer is up and the background music is ducked
		// below half volume.
		Assert.True(view.WinDialog.activeSelf && view.RegularWinLayer.activeSelf && view.GameLogic.BGAudio.volume < 0.5f);
		Assert.Equal(new[] { amount.ToString(), payout.Multiplier.ToString(), "20", string.Join("\n", payout.Multiplier.ToString().ToCharArray()) },
			new[] { view.WinText, view.WheelMultiplierText, view.BetMultiplierText, view.WedgeText }.Select(t => t.text));
		// The first colon-separated field of WedgeColor is a 0–255 red value, compared after
		// scaling to 0–1. For example, 255 gives 1.0.
		Assert.Equal(float.Parse(payout.WedgeColor.Split(':')[0]) / 255f, view.WedgeArt.color.r, 4);
		Assert.Null(paid);
		// Four more seconds complete the bonus. OnBonusComplete hands over the same Winnings
		// object, and the credits rise by exactly the amount.
		Run(4f);
		Assert.True(paid == view.StateMachine.Winnings && TestWorld.User.Credits == credits + amount);
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Init picks the stop slice, the winnings and all eight payouts directly. Each chosen stop
	/// must end under the pointer, and only the last slice uses the jackpot layer.
	/// </summary>
	[Fact]
	public void MegaWheelRestsOnTheStopSliceForEachIndexAndShowsTheJackpotAtItsMinBet()
	{
		TestWorld.Reset();
		InSlotScene();
		MegaWheelBonusView view = MakeWheel();
		// Payout amounts 5,000 to 1,000,000, one per slice in label order.
		List<double> payouts = new List<double> { 5, 25, 10, 50, 15, 100, 20, 1000 }.Select(m => m * 1000).ToList();
		// These stops cover the first slice, middle slices and the last slice.
		foreach (int stop in new[] { 0, 2, 5, 7 })
		{
			view.Init(stop, new Resource { Name = "Credits", Count = payouts[stop] }, payouts, 1000);
			Assert.True(On(view.GrandJackpotSlice));
			Assert.Equal(stop, Spin(view));
			Run(1.6f);
			Assert.True(view.JackpotWinLayer.activeSelf == (stop == 7) && view.RegularWinLayer.activeSelf == (stop != 7));
			// Lets the round finish before the next Init reuses the view.
			Run(4f);
		}
		TestWorld.NoErrors();
		// Six payouts with 500 as the last argument: label 5 holds 100 × 1000 = 100,000, and
		// 100,000 / 500 = 200 is drawn as "2\n0\n0".
		view.Init(1, new Resource { Name = "Credits", Count = payouts[1] }, payouts.GetRange(0, 6), 500);
		Assert.True(view.PayoutText[5].text == "2\n0\n0" && Spin(view) == 1);
	}

	/// <summary>
	/// The ball is built on a tk2dSprite so its sprite name can be checked. Collisions are
	/// delivered with SendMessage, so no physics step is needed.
	/// </summary>
	[Fact]
	public void PachinkoBallReportsPegsAndBucketsToItsBoard()
	{
		TestWorld.Reset();
		InSlotScene();
		PachinkoBonusView board = Make<PachinkoBonusView>();
		board.Bet = 2;
		PachinkoBall ball = Make<tk2dSprite>().gameObject.AddComponent<PachinkoBall>();
		ball.gameObject.AddComponent<PachinkoHitSound>().Clips.Add(Clip);
		ball.View = board;
		ball.FlyupTextPrefab = Resources.Load<GameObject>("DialogPrefabs/FlyupText").GetComponent<FlyupText>();
		ball.transform.position = new Vector3(10, 20, 0);
		Frame();
		// On its first frame the ball plays one hit sound and spawns its spawn effect at its own
		// position (10, 20).
		Assert.True(OneShots == 1 && Find("SpawnEffectPrefab(Clone)").position == ball.transform.position);

		PachinkoPeg peg = Make<PachinkoPeg>();
		peg.Multiplier = 3;
		Make<PachinkoHitSound>().Clips.Add(Clip);
		ball.SendMessage("OnCollisionEnter2D", new Collision2D(peg.gameObject));
		// A peg with multiplier 3 records one hit and sets the ball's multiplier to 3, which
		// switches the ball to its multiplier sprite.
		Assert.True(peg.Hits == 1 && ball.Multiplier == 3);
		Assert.Equal("Pachinko_Ball_Multiplier", ball.GetComponent<tk2dSprite>().CurrentSpriteName);
		// Hitting an object that only carries a PachinkoHitSound still plays a sound, bringing the
		// count to two.
		ball.SendMessage("OnCollisionEnter2D", new Collision2D(Find("PachinkoHitSound").gameObject));
		Assert.Equal(2, OneShots);

		PachinkoBucketArea bucket = Make<PachinkoBucketArea>();
		bucket.Payout = 5;
		ball.SendMessage("OnTriggerEnter2D", bucket.gameObject.AddComponent<Collider2D>());
		FlyupText flyup = Find("FlyupText(Clone)").GetComponent<FlyupText>();
		// The bucket pays 5 × ball multiplier 3 × bet 2 = 30, which goes into the board's TotalWin
		// and the "+30" fly-up.
		Assert.True(board.TotalWin == 30 && flyup.Text.text == "+30" && flyup.transform.position.y == 95f);
		Assert.NotNull(Find("ExpireEffectPrefab(Clone)"));
		// Setting the multiplier back to 1 restores the plain ball sprite.
		ball.setMultiplier(1);
		Assert.Equal("Pachinko_Ball", ball.GetComponent<tk2dSprite>().CurrentSpriteName);
		Frame();
		// The ball has removed itself by the next frame. A destroyed Unity object compares equal
		// to null.
		Assert.True(ball == null);
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Builds the help rows from the GoldRush paytable and checks their layout, texts and sprites,
	/// and that Play fires its event and removes the dialog.
	/// </summary>
	[Fact]
	public void HelpDialogBuildsItsRowsFromThePaytable()
	{
		TestWorld.Reset();
		InSlotScene();
		SlotConfig config = SlotConfig.FromFile(File.OpenRead(Path.Combine(Resources.Root, "GoldRushConfig.json")));
		tk2dSpriteCollectionData sprites = Make<tk2dSpriteCollectionData>();
		sprites.SpriteNames.AddRange(new[] { "GoldRush_Wild", "GoldRush_MegaWheel", "GoldRush_Symbols", "GoldRush_Jackpot" });
		HelpDialog help = Make<HelpDialog>();
		bool played = false;
		help.OnPlayClicked += () => played = true;
		help.BuildDialog(config, sprites);
		LoadingPanelEntry[] rows = help.Content.GetComponentsInChildren<LoadingPanelEntry>();
		// Rows step down by 70, or by 90 where a separator sits 10 above the next row: 0 to -90
		// spans the separator at -80, and -300 to -390 spans the one at -380.
		Assert.Equal(new float[] { 70, 0, -90, -160, -230, -300, -390 }, rows.Select(r => r.transform.localPosition.y));
		Assert.Equal(new float[] { -80, -380 }, help.Content.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("LoadingPanelSep")).Select(t => t.localPosition.y));
		Assert.Equal(530, help.Scroll.ContentLength);
		// Each symbol row lists its 3x, 4x and 5x payouts with thousands separators.
		Assert.Equal("3x = 2,500\n4x = 10,000\n5x = 50,000", rows[2].Text.text);
		Assert.Equal("3x = 100\n4x = 500\n5x = 2,005", rows[5].Text.text);
		// Row 3 shows part of the shared Symbols sprite, with a clip rect y of two thirds.
		Assert.True(rows[3].Sprite.CurrentSpriteName == "GoldRush_Symbols" && Math.Abs(rows[3].Sprite.ClipRect.y - 2f / 3f) < 1e-4);
		// Every row's sprite ends up 7.5 units wide, whatever its source size.
		Assert.All(rows, r => Assert.Equal(7.5f, r.Sprite.GetBounds().size.x, 3));
		config.HelpDialogMultiplier = 0;
		// With HelpDialogMultiplier at 0, regenerating the text for Payouts[9]'s symbol still
		// gives row 5's text.
		Assert.Equal(rows[5].Text.text, help.GenerateSymbolText(config.Payouts[9].Symbol, config));

		Frame();
		help.PlayButton.Click();
		Frame();
		Assert.True(played && help == null);
		TestWorld.NoErrors();
	}

	/// <summary>
	/// The tooltip pops in to full scale, shrinks and regrows when a level message replaces
	/// diamonds, then shows the level's diamonds, then hides. Hide closes it early.
	/// </summary>
	[Fact]
	public void BetTooltipShowsDiamondsOrLevelAndClosesOnTime()
	{
		TestWorld.Reset();
		InSlotScene();
		BetTooltip tip = Make<BetTooltip>();
		tip.DiamondCenteredText.TextFields = new[] { tip.DiamondText };
		tip.LevelCenteredText.TextFields = new[] { tip.LevelText };
		// The root's x scale is 0 when hidden and 1 when fully shown.
		Func<float> scale = () => tip.RootTooltip.transform.localScale.x;
		tip.ShowDiamonds(500);
		Run(0.3f);
		Assert.True(tip.DiamondText.text == "+500" && scale() == 1f);
		// A level shown while diamonds are up first shrinks the tooltip; it is below full scale
		// 0.1 s later.
		tip.ShowLevel(7, 300);
		Run(0.1f);
		Assert.True(scale() < 1f);
		Run(0.3f);
		Assert.True(tip.LevelText.text == "Level 7" && scale() == 1f && On(tip.LevelCenteredText) && !On(tip.DiamondCenteredText));
		// Thread.Sleep lets wall-clock time pass, which Run does not supply. The switch from the
		// level text to its 300 diamonds happens only after that real delay.
		Thread.Sleep(2000);
		Run(0.5f);
		Assert.True(tip.DiamondText.text == "+300" && scale() == 1f && On(tip.DiamondCenteredText) && !On(tip.LevelCenteredText));
		// Another real three seconds and the tooltip has closed to scale 0.
		Thread.Sleep(3000);
		Run(0.3f);
		Assert.Equal(0f, scale());
		tip.ShowDiamonds(5);
		Run(0.3f);
		tip.Hide();
		Run(0.3f);
		Assert.Equal(0f, scale());
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Checks a number tween, text recentring, a level bar that fits a target area, and a credit
	/// display that can pause.
	/// </summary>
	[Fact]
	public void ViewsTweenTheirNumbersAndFollowTheUser()
	{
		TestWorld.Reset();
		InSlotScene();
		tk2dTextMesh count = Make<tk2dTextMesh>();
		bool counted = false;
		// The tween runs from 0 to 1000 over 2 s into the format string and calls back at the end.
		count.gameObject.AddComponent<NumberTweenScript>().Tween(0, 1000, 2f, "Win {0}", 0, () => counted = true);
		Assert.Equal("Win 0", count.text);
		Run(1f);
		// Halfway through, at 1 s of 2, the text reads 500.
		Assert.Equal("Win 500", count.text);
		Run(1.1f);
		// The final value is formatted with a thousands separator.
		Assert.True(count.text == "Win 1,000" && counted);

		CenteredText centered = Make<CenteredText>();
		centered.TextFields = new[] { count };
		count.text = "12345";
		Frame();
		count.text = "1234567890";
		centered.Recenter();
		// After a frame at five characters, recentring for ten characters moves the holder to x
		// 1.5.
		Assert.Equal(1.5f, centered.Holder.localPosition.x, 3);

		ExpandToArea area = Make<ExpandToArea>();
		LevelView level = area.gameObject.AddComponent<LevelView>();
		area.SlicesToExpand = new[] { new ExpandToArea.Entry { Slice = level.BackgroundSlice, InsetPixels = new Vector2(4, 0) } };
		area.ObjectsToCenter = new[] { level.LevelText.transform };
		area.ExpandX = true;
		TestWorld.User.Exp = 2000;
		// While listening, setting Exp updates the level text and fill at once, without a frame.
		// 2000 exp shows Level 2 with a fill of 25.
		level.ListenForChanges(TestWorld.User);
		Assert.True(level.LevelText.text == "Level 2" && level.FillSlice.dimensions.x == 25f);
		area.TargetPosition.position = new Vector3(2, 0, 0);
		Frame();
		// Moving the target to x 2 and running a frame widens the background to 64 (with a 4-pixel
		// inset), centres the level text at x 1 and widens the fill to 32.
		Assert.Equal(new[] { 64f, 1f, 32f }, new[] { level.BackgroundSlice.dimensions.x, level.LevelText.transform.position.x, level.FillSlice.dimensions.x });
		TestWorld.User.Exp = 4000;
		Assert.True(level.LevelText.text == "Level 3" && level.FillSlice.dimensions.x == 16f);

		CreditView credits = Make<CreditView>();
		credits.ListenForChanges(TestWorld.User);
		// After about 3 s the display has rolled to the new value, rounded to whole credits:
		// 1,234,567.8 shows as 1,234,568.
		TestWorld.User.Credits = 1234567.8;
		Run(3.1f);
		Assert.Equal("1,234,568", credits.CreditText.text);
		// While paused, changes to the user's credits are not shown. ResumeUpdates then rolls to
		// the latest value, 10.
		credits.PauseUpdates();
		TestWorld.User.Credits = 10;
		Run(3.1f);
		Assert.Equal("1,234,568", credits.CreditText.text);
		credits.ResumeUpdates();
		Run(3.1f);
		Assert.Equal("10", credits.CreditText.text);
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Covers every play path of the audio manager, a level reload, event-driven audio, muting,
	/// sounds loaded beside a slot bundle, and volume kept on offset and named loops.
	/// </summary>
	[Fact]
	public void AudioManagerPlaysClipsSourcesSetsAndLoopsAcrossScenesButNothingWhenMuted()
	{
		TestWorld.Reset();
		InSlotScene();
		SlotsAudioManager audio = SlotsAudioManager.Instance;
		// A second manager is created, yet after the level reloads only the original instance
		// remains.
		Make<SlotsAudioManager>();
		Application.LoadLevel("Slot");
		Frame();
		Assert.Same(audio, Assert.Single(Object.FindObjectsOfType<SlotsAudioManager>()));

		Assert.True(audio.Play(Clip) == 10f && OneShots == 1);
		// With 2 as the offset, the call returns 8 (the 10 s clip less 2 s) and plays on a
		// separate looping source, which has stopped 3.1 s later.
		Assert.True(audio.Play(Clip, 1, 2, 3) == 8f && Playing == 1);
		Run(3.1f);
		Assert.Equal(0, Playing);
		AudioSource own = Make<AudioSource>();
		own.clip = Clip;
		Assert.True(audio.Play(own) == 10f && own.isPlaying);
		// Playing from a one-name set and from a one-clip set each returns the clip's 10 s.
		Assert.Equal(20f, audio.PlayFromSet(new List<string> { "CreditRoll_MusicLoop" }) + audio.PlayFromSet(new List<AudioClip> { Clip }));
		AudioSource loop = audio.Loop(Clip, 1, 0, 4, Clip);
		// At 3.6 s the loop is still running and four one-shots have been counted in all. By 4.1 s
		// it has stopped.
		Run(3.6f);
		Assert.True(loop.loop && loop.isPlaying && OneShots == 4);
		Run(0.5f);
		Assert.False(loop.isPlaying);
		Assert.Equal(Clip.name, audio.Loop("CreditRoll_MusicLoop", "GoldRush").clip.name);
		// A name not found in the bundle returns 0 and plays nothing, so the sum is 10 and only
		// one one-shot is added.
		Assert.True(audio.PlaySound("CreditRoll_MusicLoop", "GoldRush") + audio.PlaySound("Missing", "GoldRush") == 10f && OneShots == 5);

		PlayAudioOnEvent onEvent = Make<PlayAudioOnEvent>();
		onEvent.Events = new List<AudioEvent> { new AudioEvent { Name = "Win", Audio = Clip }, new AudioEvent { Name = "Win" } };
		// "Lose" matches no event. "Win" matches two, and the one with no audio adds nothing.
		onEvent.OnEvent("Lose");
		onEvent.OnEvent("Win");
		Make<PlayAudioScript>().Audio = Clip;
		Frame();
		AudioSource shared = audio.GetComponent<AudioSource>();
		shared.Play();
		Object.Destroy(Find("PlayAudioScript").gameObject);
		Frame();
		// Seven one-shots: five before, one from the Win event and one from PlayAudioScript.
		// Destroying the PlayAudioScript object also stops the shared source started just before.
		Assert.True(OneShots == 7 && !shared.isPlaying);

		// An empty set and a muted user play nothing.
		own.Stop();
		// The source count is taken first so the muted calls can be shown to create no new source.
		int sources = Object.FindObjectsOfType<AudioSource>().Length;
		Assert.Equal(0f, audio.PlayFromSet(new List<AudioClip>()));
		TestWorld.User.MuteSound = true;
		Assert.Equal(0f, audio.Play(Clip) + audio.Play(Clip, 1, 2, 3) + audio.Play(own) + audio.PlaySound("CreditRoll_MusicLoop", "GoldRush"));
		Assert.Null(audio.Loop(Clip, 1, 0, 4, Clip));
		Assert.True(OneShots == 7 && !own.isPlaying && Object.FindObjectsOfType<AudioSource>().Length == sources);

		// A slot bundle's sound: "<bundle>.<name>.wav" beside the bundle file.
		TestWorld.User.MuteSound = false;
		string remote = PlatformConstants.REMOTE_GAME_BASE;
		// Points the remote base at a fresh temp folder so the bundle URL resolves to a local
		// file.
		PlatformConstants.REMOTE_GAME_BASE = new Uri(Path.Combine(Path.GetTempPath(), "lobby-cdn", Guid.NewGuid().ToString("N"))).AbsoluteUri;
		BundleDescription reels = new BundleDescription { Name = "Reels", Version = 1 };
		string bundle = new Uri(AssetBundleManager.GetBundleUrl(reels)).LocalPath;
		Directory.CreateDirectory(Path.GetDirectoryName(bundle));
		File.WriteAllText(bundle, "{\"assets\": {}}");
		// ChangeExtension swaps the bundle file's extension for "Spin.wav", so the sound is stored
		// as "<bundle>.Spin.wav" beside it.
		File.Copy(Path.Combine(Resources.Root, "Audio/PayoutSound.wav"), Path.ChangeExtension(bundle, "Spin.wav"));
		audio.StartCoroutine(new SlotLoader().Load(reels));
		Run(0.1f);
		// The remote base is restored once the load has run for 0.1 s.
		PlatformConstants.REMOTE_GAME_BASE = remote;
		Assert.True(audio.PlaySound("Spin", "Reels") == 10f && audio.GetComponent<AudioSource>().LastOneShot.name == "Spin");

		// An offset play lasts the rest of its clip; it and a loop by name keep the caller's volume, and the loop its end.
		AudioSource named = audio.Loop("CreditRoll_MusicLoop", "GoldRush", 0.5f, 0, 4, Clip);
		Assert.True(audio.PlaySound("CreditRoll_MusicLoop", "GoldRush", 0.5f, 2) == 8f && named.volume == 0.5f);
		Run(4.1f);
		Assert.True(Playing == 2 && Object.FindObjectsOfType<AudioSource>().Count(s => s.isPlaying && s.volume == 0.5f) == 1);
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Checks the layout and button behaviour of GenericDialog and GenericTextDialog, including a
	/// dialog kept open after its action and a text dialog reopened with Init.
	/// </summary>
	[Fact]
	public void GenericDialogsFitTheirTextAndRunTheirButtons()
	{
		TestWorld.Reset();
		InSlotScene();
		UILogic ui = Make<UILogic>();
		int acted = 0;
		GenericDialog one = ui.ShowGenericDialog("Title", "One line", () => acted++, true);
		Frame();
		float height = one.Background.dimensions.y;
		// A one-line dialog is 583 wide with its body at y -20. Its height is kept to compare with
		// a three-line body.
		Assert.True(one.Background.dimensions.x == 583f && one.BodyText.transform.localPosition.y == -20f);
		Assert.True(one.TitleText.transform.localPosition.y > 0 && one.XButton.transform.localPosition.y > 0 && one.ActionButton.transform.localPosition.y < 0);
		one.ActionButton.Click();
		Frame();
		Assert.True(acted == 1 && one == null);

		// With false as the last argument, the action runs but the dialog stays open. The X button
		// then closes it without running the action.
		GenericDialog stays = ui.ShowGenericDialog("Title", "Three\nlines\nhere", () => acted++, true, false);
		Frame();
		Assert.True(stays.Background.dimensions.y > height);
		stays.ActionButton.Click();
		Frame();
		Assert.True(acted == 2 && stays.gameObject.activeSelf);
		stays.XButton.Click();
		Frame();
		Assert.True(acted == 2 && stays == null);

		int action = 0, close = 0, hooks = 0;
		GenericTextDialog text = ui.ShowGenericTextDialog("Body", () => action++, () => close++, false, true, true);
		text.OnAction = () => hooks++;
		Frame();
		// With no header, the X shown and an action present, the close button moves to x -87
		// beside the action and the achievement sound plays.
		Assert.True(!text.HeaderImage.activeSelf && On(text.XButton) && text.CloseButton.transform.localPosition.x == -87f && text.AchievementSound.isPlaying);
		text.ActionButton.Click();
		Frame();
		// The action runs both the action callback and the OnAction hook, but not the close
		// callback.
		Assert.True(action == 1 && hooks == 1 && close == 0 && text == null);

		// With no action, the action button is hidden and the close button is centred at x 0.
		GenericTextDialog info = ui.ShowGenericTextDialog("Info", null, () => close++, true, false);
		info.OnClose = () => hooks++;
		Frame();
		Assert.True(!On(info.ActionButton) && info.CloseButton.transform.localPosition.x == 0 && !info.AchievementSound.isPlaying);
		info.CloseButton.Click();
		info.Init("Again", null, () => hooks += 5);
		info.Open();
		info.CloseButton.Click();
		Frame();
		// hooks goes from 1 to 2 on the first close (OnClose) and to 7 on the second (the +5 close
		// callback from Init). close stays at 1, so after Init neither the old close callback nor
		// OnClose runs again.
		Assert.True(close == 1 && hooks == 7 && info == null);
		TestWorld.NoErrors();
	}

	/// <summary>
	/// Covers level-gated activation, map pins, a badge, a visibility toggle, a wrapping barrel,
	/// spawned effects and effect expiry.
	/// </summary>
	[Fact]
	public void SmallBehavioursFollowTheLevelStateTimeAndEffects()
	{
		TestWorld.Reset();
		InSlotScene();
		// 7000 exp is enough for level 4: the level-4 script is on, its inverted twin is off, and
		// the level-5 pin stays dark.
		TestWorld.User.Exp = 7000;
		TestWorld.User.CheckLevelUp(true);
		ActiveOnLevelScript reached = Make<ActiveOnLevelScript>(), inverted = Make<ActiveOnLevelScript>();
		reached.Level = inverted.Level = 4;
		inverted.Invert = true;
		MapDot lit = Make<tk2dSprite>().gameObject.AddComponent<MapDot>(), dark = Make<tk2dSprite>().gameObject.AddComponent<MapDot>();
		lit.Level = 3;
		dark.Level = 5;
		Run(1.4f);
		Assert.True(On(reached) && !On(inverted) && lit.GetComponent<tk2dSprite>().CurrentSpriteName == null);
		Run(2f);
		// The level-3 pin lights only after more than 1.4 s.
		Assert.True(lit.GetComponent<tk2dSprite>().CurrentSpriteName == "lobby_pin_light" && dark.GetComponent<tk2dSprite>().CurrentSpriteName == null);

		UIBadge badge = Make<UIBadge>();
		badge.Show(3);
		bool shown = On(badge) && badge.TextMesh.text == "3";
		badge.Show(0);
		// Show(0) hides the badge.
		Assert.True(shown && !On(badge));

		VisibilityToggle toggle = Make<VisibilityToggle>();
		toggle.Toggles = Enumerable.Range(0, 3).Select(i => new GameObject()).ToArray();
		toggle.InitialState = 1;
		Frame();
		Assert.Equal(new[] { false, true, false }, toggle.Toggles.Select(t => t.activeSelf));
		// State 3 is out of range for three toggles (0–2), so nothing changes and a warning is
		// logged.
		toggle.State = 3;
		Assert.Equal(new[] { false, true, false }, toggle.Toggles.Select(t => t.activeSelf));
		Assert.Contains(Debug.Messages, m => m.StartsWith("[Warning] Visibility Toggle"));

		MovingBarrel barrel = Make<MovingBarrel>();
		barrel.Moving = true;
		barrel.transform.position = new Vector3(1999, 0, 0);
		Frame();
		// Past x 1999 the barrel wraps to -2000, then moves 200 units a second.
		Assert.Equal(-2000f, barrel.transform.position.x);
		Run(1f);
		Assert.Equal(-1800f, barrel.transform.position.x, 1);

		GameObject spawner = new GameObject();
		spawner.transform.SetParent(new GameObject("Holder").transform);
		spawner.SetActive(false);
		SpawnVFXScript spawn = spawner.AddComponent<SpawnVFXScript>();
		spawn.VFX.transform.position = new Vector3(1, 2, 3);
		spawn.World = true;
		spawner.SetActive(true);
		// Enabling the spawner puts a VFX clone under its parent Holder, at a local position equal
		// to the VFX's world position.
		Transform effect = Find("Holder").Find("VFX(Clone)");
		Assert.Equal(new Vector3(1, 2, 3), effect.localPosition);
		spawner.SetActive(false);
		Frame();
		// Disabling the spawner removes its effect by the next frame.
		Assert.True(effect == null);

		Make<LobbyVFXScript>();
		ParticleSystem particles = Make<ParticleSystem>(Make<FXExpirationBehaviour>().transform);
		Run(0.5f);
		// Within 0.5 s a flash effect appears at (61, 50, 586), while the particles under the
		// expiring object still exist.
		Assert.True(Find("flashVFX(Clone)").position == new Vector3(61, 50, 586) && particles != null);
		Run(0.6f);
		// By 1.1 s the expiring object has removed itself.
		Assert.True(Find("FXExpirationBehaviour") == null);
		TestWorld.NoErrors();
	}
}
