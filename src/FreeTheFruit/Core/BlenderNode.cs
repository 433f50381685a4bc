/*
 * Runs the blender screen: a Box2D simulation of rescued fruit drawn through a jug-shaped mask, a
 * hold-to-blend touch control that slices fruit until none remain, a once-a-day lockout countdown,
 * and the coupon draw with its splat animation. Begin builds the display tree, the mask render
 * texture and then the physics world, since the world's walls and sensors are sized from the mask
 * bounds. Show and Hide tween the blender between its hidden home pose and its active pose; Show
 * also decides between the lockout timer and enabling the blend button. Each Update renders the
 * contents into the mask texture, advances blending and the juice level or the countdown, and
 * steps the simulation by a fixed 1/60 s. When every spawned fruit has been sliced, Update stops
 * blending and starts EnterDraw, whose result chooses the winner or consolation screen after
 * ScreenSplats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Millipede.Core;
using TK421;
using System.Drawing;
using OpenTK;
using Box2D.Common;
using Box2D.Dynamics;
using Box2D;
using System.Threading.Tasks;

namespace FreeTheFruit.Core
{
	public class BlenderNode : FreeTheFruitAppNode
	{
		/// <summary>
		/// Bit flags passed as the category and mask of Box2D filters; a fixture pair only collides
		/// when each one's category is in the other's mask.
		/// </summary>
		public enum CollisionCategory
		{
			Ground = 0x01,
			Wall = 0x02,
			Fruit = 0x04,
			SlicedFruit = 0x08,
			KillSensor = 0x0F
		}

		public enum CollisionGroup
		{
			None = -1,
			Ground = 0,
			Fruit = 1,
			ChoppedFruit = 2,
			KillSensor = 3
		}

		/// <summary>
		/// Home is the hidden pose, Blend allows holding the button and drives the juice level,
		/// Locked shows the countdown overlay.
		/// </summary>
		public enum State
		{
			Home,
			Blend,
			Locked
		}

		/// <summary>
		/// Rescued fruit needed to enable blending, and the count above which extra fruit no longer
		/// adds bodies or juice height.
		/// </summary>
		public static int MIN_FRUIT_TO_BLEND = 500;
		public static int MAX_FRUIT_TO_BLEND = 1500;

		//juice up (animated)
		float juiceOnY = 340f;
		//juice down (still level)
		float juiceOffY = 395f;
		/// <summary>
		/// Juice Y targets for the lowest and highest full levels; a smaller Y is higher on screen,
		/// since gravity pulls toward larger Y.
		/// </summary>
		float juiceMinlevel = 200f;
		float juiceMaxlevel = 110f;
		/// <summary>
		/// Juice Y reached at Progress 1, computed in the constructor from the rescued fruit count.
		/// </summary>
		float juiceFullY;

		State state = State.Home;

		DisplayObject blenderLayer;

		AnimatedDisplayObject blendStartButtonView;
		AnimatedDisplayObject blendButtonView;
		AnimatedDisplayObject dial;

		ImageDisplayObject blenderMask;
		/// <summary>
		/// Offscreen texture holding blenderContentsLayer each frame, sampled by the mask shader so
		/// contents appear only inside the jug shape.
		/// </summary>
		RenderTextureDisplayObject maskedLayer;
		DisplayObject blenderContentsLayer;
		AnimatedDisplayObject blenderView;
		DisplayObject fruitLayer;

		DisplayObject juiceLayer;
		DisplayObject juicePulseLayer;
		AnimatedDisplayObject juice;

		DisplayObject iceLayer;
		DisplayObject jugBackground;
		DisplayObject jugForeground;

		DisplayObject lockoutView;

		/// <summary>
		/// Server time at the lockout check, local clock at that moment, and local time passed
		/// since; together they drive the countdown without polling the server.
		/// </summary>
		DateTime serverStartTime;
		DateTime localStartTime;
		DateTime lastBlendTime;
		TimeSpan elapsed;

		PointF blenderPosition;
		PointF blenderHiddenPosition;
		float blenderHiddenScale;

		/// <summary>
		/// Positive y is downward, so fruit fall toward bounds.Bottom where the ground and sensors
		/// sit.
		/// </summary>
		b2Vec2 gravity = new b2Vec2(0.0f, 12.0f);
		public B2DSimulation simulation;
		/// <summary>
		/// Bounds of the blender mask in its parent, set by InitBlenderMask; every wall and sensor
		/// in InitSimulation is placed relative to it.
		/// </summary>
		RectangleF bounds;

		List<BlenderFruit> allFruit = new List<BlenderFruit>();
		/// <summary>
		/// Frames counted while blending, reset every 30; it paces slicing in Update.
		/// </summary>
		int bladeTick;
		B2DObject bladeSensor;

		public bool IsBlending
		{
			get;
			private set;
		}

		/// <summary>
		/// Number of fruit bodies spawned; Progress is the sliced share of it, e.g. 60 spawned with
		/// 15 still in allFruit gives 1 - 15/60 = 0.75, and none spawned gives 0.
		/// </summary>
		int startAmount;
		//allow 6% of rescued fruit to actually be blended
		public float Progress { get{ return startAmount > 0 ? 1f - (float)allFruit.Count / startAmount : 0f; } }

		public DisplayObject BackButtonView
		{
			get;
			private set;
		}
		public Button BackButton
		{
			get;
			set;
		}
		DisplayObject uiLayer;
		TouchArea touchArea;
		Button helpButton;

		NumberField hoursField;
		NumberField minutesField;
		NumberField secondsField;
		DisplayObject colon1;
		DisplayObject colon2;
		DisplayObject timerContainer;

		public BlenderNode()
		{
			// Example: 1000 rescued gives blendable 1000, startAmount 60 and juiceFullY = 200 -
			// 500/1000 * 90 = 155; 3000 rescued is capped at 1500, giving 90 fruit and juiceFullY
			// 110; 400 rescued gives 24 fruit and juiceFullY 340, the same as juiceOnY.
			int blendable = Math.Min(MAX_FRUIT_TO_BLEND, AppSettings.RescuedFruit);
			startAmount = (int)(blendable * 0.06f);
			if(blendable < MIN_FRUIT_TO_BLEND)
			{
				juiceFullY = juiceOnY;
			}
			else
			{
				juiceFullY = juiceMinlevel - (blendable - MIN_FRUIT_TO_BLEND) / (float)(MAX_FRUIT_TO_BLEND - MIN_FRUIT_TO_BLEND) * (juiceMinlevel - juiceMaxlevel);
			}
		}

		public override void Prepare()
		{
			base.Prepare();
		}

		public override void Begin()
		{
			base.Begin();

			blenderLayer = new DisplayObject();
			// Centers a 320-unit-wide layout horizontally on the logical screen.
			blenderLayer.X = (graphicsEngine.Screen.LogicalSize.Width - 320f) * 0.5f;
			View.AddChild(blenderLayer);

			blenderView = graphicsEngine.LoadFromTemplate("blender_BlenderView") as AnimatedDisplayObject; 

			DisplayObject ground = blenderView["ground"];
			RectangleF groundBounds = ground.GetBounds(null);
			// A white block reaching 180 units below the ground art, so nothing shows underneath
			// it.
			ground.AddChild(new Block1138DisplayObject(new Vector2(groundBounds.Left,groundBounds.Bottom - 4f), new Vector2(groundBounds.Width,180f), Color.White));

			// On screens wider than the ground art, it is stretched to screen width plus 5% and
			// shifted back by the layer offset so it starts at the screen's left edge.
			if(groundBounds.Width < graphicsEngine.Screen.Width)
			{
				ground.ScaleX = graphicsEngine.Screen.Width / groundBounds.Width + 0.05f;
				ground.X = -blenderLayer.X;
			}

			iceLayer = blenderView["ice"];
			jugBackground = blenderView["jugBackground"];
			jugForeground = blenderView["jugForeground"];

			blenderLayer.AddChild(blenderView);

			blendStartButtonView = blenderView["btn_blend_inactive"] as AnimatedDisplayObject;
			blendStartButtonView.Stop();
			blendButtonView = blenderView["btn_blend"] as AnimatedDisplayObject;
			blendButtonView.Stop();
			dial = blenderView["dial"] as AnimatedDisplayObject;
			dial.Stop();

			blenderContentsLayer = new DisplayObject();
			// Contents go under the jug foreground; InitBlenderMask then puts the mask there too,
			// and the fruit layer is placed under the contents.
			blenderView.InsertBelow(blenderContentsLayer, jugForeground);

			// Must run before InitSimulation, because it sets bounds, which the physics geometry
			// and fruit spawning use.
			InitBlenderMask();

			InitSimulation();

			fruitLayer = new DisplayObject();
			fruitLayer.X = bounds.X;

			blenderView.InsertBelow(fruitLayer, blenderContentsLayer);

			AddFruit();

			juiceLayer = new DisplayObject();
			blenderContentsLayer.AddChild(juiceLayer);

			juicePulseLayer = new DisplayObject();
			juiceLayer.AddChild(juicePulseLayer);
			// Solid orange fill under the juice art, extending well below it so the column looks
			// filled as it rises and pulses.
			juicePulseLayer.AddChild(new Block1138DisplayObject(new Vector2(-150f, 2f), new Vector2(450f, 400f), Color.FromArgb(255, 255, 155, 25)));

			juiceLayer.X = bounds.X;
			juiceLayer.Y = juiceOffY;
			juice = graphicsEngine.LibraryManager.LoadFromTemplate("blender_BlenderJuice") as AnimatedDisplayObject;
			juicePulseLayer.AddChild(juice);

			juiceLayer.Alpha = 0.75f;

			blenderView.Position = blenderPosition = new PointF(-16, 10);
			blenderHiddenPosition = new PointF(-130, 30);
			blenderHiddenScale = 1.8f;

			uiLayer = new DisplayObject();
			View.AddChild(uiLayer);

			BackButtonView = graphicsEngine.LibraryManager.LoadFromTemplate("ButtonBack");
			uiLayer.AddChild(BackButtonView);
			AlignToScreen(BackButtonView, Alignment.Left, Alignment.Top, 14);

			DisplayObject help = graphicsEngine.LibraryManager.LoadFromTemplate("ButtonHelp");
			uiLayer.AddChild(help);
			helpButton = AddButton(help, OnHelpButton);
			AlignToScreen(help, Alignment.Right, Alignment.Top, 14);

			touchArea = AddTouchArea(blendStartButtonView);
			touchArea.OnTouchCancel += onTouchCancel;
			touchArea.OnTouchDown += onTouchDown;
			touchArea.OnTouchUp += onTouchUp;

			// Begin leaves the blender in its hidden home pose; Show brings it in.
			Hide(false);
		}

		public override void Dispose()
		{
			base.Dispose();
			simulation.Destroy();
		}

		/// <summary>
		/// Renders blenderContentsLayer into a texture and gives the mask image a shader that
		/// samples it, so the juice and its fill appear clipped to the jug outline.
		/// </summary>
		void InitBlenderMask()
		{
			blenderMask = graphicsEngine.LoadFromTemplate("blender_BlenderMask") as ImageDisplayObject; 

			RectangleF blenderMaskBounds = blenderMask.GetBounds(null);

			Logger.Verbose("blender mask bounds: ", blenderMaskBounds.ToString());

			// Texture rectangle matches the mask bounds, 10 units wider.
			maskedLayer = new RenderTextureDisplayObject(new Rectangle((int)blenderMaskBounds.Left, (int)blenderMaskBounds.Top, (int)blenderMaskBounds.Width+10, (int)blenderMaskBounds.Height), graphicsEngine.Screen.ContentScale);
			maskedLayer.RenderObjectToTexture(blenderContentsLayer, false);
			AddDisposable(maskedLayer);

			//vertex position    uv
			//bottom left (0)    (0, 16)
			//bottom right (1)   (16, 16)
			//top left (2)       (0, 0)
			//top right (3)      (16, 0)
			//texture uvs start as xy with normalized values so that x:0-1, y:1-0
			//first translate it so that texture bottom left is at origin
			Matrix4 modelToUV = Matrix4.CreateTranslation(-blenderMask.UVs[0].X, -blenderMask.UVs[0].Y, 0f) *
				Matrix4.Scale(1f / (blenderMask.UVs[3].X - blenderMask.UVs[0].X), 1f / (blenderMask.UVs[0].Y - blenderMask.UVs[3].Y), 1.0f);

			// The second matrix maps from the mask's 0-1 range into the part of the texture it
			// covers: it scales by the mask-to-texture size ratio and offsets by the mask's left
			// and top edges, with Y flipped by 1 - top / height.
			RectangleF fruitLayerBounds = maskedLayer.GetBounds(null);

			Matrix4 fruitLayerBoundsToUV = Matrix4.Scale(blenderMaskBounds.Width / fruitLayerBounds.Width, blenderMaskBounds.Height / fruitLayerBounds.Height, 1f) *
				Matrix4.CreateTranslation((blenderMaskBounds.Left) / fruitLayerBounds.Width,
					(1f - blenderMaskBounds.Top / fruitLayerBounds.Height),0f);

			Shader shader = graphicsEngine.EffectManager.LoadEffect("Shader.vsh", "ShaderUVTransform.fsh", true);
			shader.SetUniform("tex1", maskedLayer.Texture);
			shader.SetUniform("uvTransform", modelToUV * fruitLayerBoundsToUV );

			blenderMask.CustomShader = shader;
			// The texture's own display object is hidden; it is seen only through the mask shader.
			maskedLayer.Visible = false;

			blenderLayer.AddChild(maskedLayer);

			blenderMask.Position = blenderPosition;
			blenderView.InsertBelow(blenderMask, jugForeground);

			// Measured in the mask's parent so the physics coordinates match those of fruitLayer
			// and juiceLayer, which are offset by bounds.X.
			bounds = blenderMask.GetBounds(blenderMask.Parent);
		}

		public void InitSimulation()
		{
			// Builds the static world: a ground, two walls leaning 5 degrees, and sensors that
			// dispose fruit when they touch them.
			simulation = new B2DSimulation(gravity, 10, 10, false);

			b2Filter groundFilter = new b2Filter((ushort)CollisionCategory.Ground, (ushort)CollisionCategory.Fruit, 0);
			b2Filter wallFilter = new b2Filter((ushort)CollisionCategory.Wall, (ushort)(CollisionCategory.Fruit | CollisionCategory.SlicedFruit),0);

			//extend the settings object for new fruit bodies
			B2FixtureSettings.DefaultSettings.friction = 0.65f;
			B2FixtureSettings.DefaultSettings.restitution = 0.1f;

			B2FixtureSettings boxFruitSettings = B2FixtureSettings.DefaultSettings.Clone();
			boxFruitSettings.friction = 0.8f;

			//ground

			float thickness = 4;
			// Ground is 1.4 times the jug width, so fruit can't roll off its ends.
			PointF center = new PointF(bounds.Width * 0.5f, bounds.Bottom - thickness * 0.5f);
			SizeF size = new SizeF(bounds.Width * 1.4f, thickness);

			B2DObject ground = simulation.CreateBox(b2BodyType.b2_staticBody, center, size, 0, boxFruitSettings);
			ground.Body.FixtureList.SetFilterData(groundFilter);

			//walls
			center = new PointF(thickness*6f, 10 + bounds.Top + bounds.Height * 0.5f);
			size = new SizeF(thickness, bounds.Height * 1.0f);

			B2DObject wallLeft1 = simulation.CreateBox(b2BodyType.b2_staticBody, center, size, -5 * MilliMath.Deg2Rad, boxFruitSettings);
			wallLeft1.Body.FixtureList.SetFilterData(wallFilter);

			center = new PointF(bounds.Width - thickness *6, 10 + bounds.Top + bounds.Height * 0.5f);
			B2DObject wallRight1 = simulation.CreateBox(b2BodyType.b2_staticBody, center, size, 5 * MilliMath.Deg2Rad, boxFruitSettings);
			wallRight1.Body.FixtureList.SetFilterData(wallFilter);

			//destroy sensor
			center = new PointF(bounds.Width * 0.5f, bounds.Bottom - thickness);
			size = new SizeF(bounds.Width * 0.8f, thickness);

			B2DObject killSensor = simulation.CreateBox(b2BodyType.b2_staticBody, 
				center, size, 0,
				new B2FixtureSettings() { isSensor = true}, 
				-1 /*not added to a group*/);

			// The kill sensor's mask admits only SlicedFruit, and the ground's mask excludes it,
			// so sliced fruit fall through the ground into this sensor just above the bottom and
			// are disposed.
			simulation.ContactListener.AddContactEventListener(killSensor, 1, B2DContactType.Begin, (contactData) => { removeFruit(contactData.ContactTarget.UserData as BlenderFruit); });


			killSensor.Body.FixtureList.SetFilterData(new Box2D.Dynamics.b2Filter((ushort)CollisionCategory.KillSensor, 
				(ushort)(CollisionCategory.SlicedFruit), 
				0));

			// A wide catch-all sensor at 1.5 times the bottom disposes any fruit, sliced or not,
			// that leaves the jug.
			center = new PointF(bounds.Width * 0.5f, bounds.Bottom * 1.5f);
			size = new SizeF(bounds.Width * 6f, thickness);

			B2DObject removeSensor = simulation.CreateBox(b2BodyType.b2_staticBody, 
				center, size, 0,
				new B2FixtureSettings() { isSensor = true}, 
				-1 /*not added to a group*/);

			simulation.ContactListener.AddContactEventListener(removeSensor, 1, B2DContactType.Begin, (contactData) => { removeFruit(contactData.ContactTarget.UserData as BlenderFruit); });


			removeSensor.Body.FixtureList.SetFilterData(new Box2D.Dynamics.b2Filter((ushort)CollisionCategory.KillSensor, 
				(ushort)(CollisionCategory.Fruit | CollisionCategory.SlicedFruit), 
				0));

			center = new PointF(bounds.Left + bounds.Width * 0.5f, bounds.Bottom - 5);
			size = new SizeF(bounds.Width, 10);

			bladeSensor = simulation.CreateBox(b2BodyType.b2_staticBody, 
				center, size, 0,
				new B2FixtureSettings() { isSensor = true}, 
				-1 /*not added to a group*/);

			bladeSensor.Body.FixtureList.SetFilterData(wallFilter);

		}

		/// <summary>
		/// Each fruit is added to the display layer, registered with the node through Add, and
		/// tracked in allFruit, whose count drives Progress.
		/// </summary>
		BlenderFruit createFruit(PointF center, float angle)
		{
			BlenderFruit fruit = new BlenderFruit(simulation, center, angle);
			fruitLayer.AddChild(fruit.View);
			Add(fruit);
			allFruit.Add(fruit);
			return fruit;
		}

		/// <summary>
		/// A fruit already sliced has been taken out of allFruit by PulseFruit, so the Contains
		/// check skips the list while its view, registration and body are still released.
		/// </summary>
		void removeFruit(BlenderFruit fruit)
		{
			if(allFruit.Contains(fruit))
				allFruit.Remove(fruit);
			fruit.View.RemoveFromParent();
			Remove(fruit, true);
			fruit.Dispose();
		}

		void OnHelpButton()
		{
			// Disabled for 15 frames after each tap, so a second tap can't open the help screen
			// twice.
			helpButton.Enabled = false;
			CampaignStatus status = App.CampaignStatus;
			// The campaign-closed text is also used when no campaign status has been loaded.
			string extraButtonContent = status == null || status.CampaignClosed ? AppContent.BlendHelp2 : AppContent.BlendHelp;
			AppScreenData extra = new AppScreenData() { 
				Title = "Blend", 
				Content = extraButtonContent, 
				HideExtraButtons = true, 
				HideImage = true
			};
			App.JumpToScreen(AppScreens.Terms, extra);
			
			Dispatch.InFrames(15, () => helpButton.Enabled = true); 
		}

		void HideButtons(bool animated = false)
		{
			// BackButton has a public setter and is never assigned here, so it must be set before
			// Show calls this.
			var buttons = new Button[] { BackButton, helpButton };
			if(!animated)
			{
				foreach(Button button in buttons)
				{
					button.DisplayObject.Scale = 0;
					button.Enabled = false;
				}
			}
			else
			{
				foreach(Button button in buttons)
				{
					button.Enabled = false;
					Tween(button.DisplayObject, new { Scale = 0.0f }, EasingFuncs.BackEaseIn(20), RepeatMode.Once, 0, null, null, null, true);
				}
			}
		}

		void ShowButtons(int delayFrames = 0)
		{
			var buttons = new Button[] { BackButton, helpButton };
			foreach(var button in buttons)
			{
				// Starts from scale 0 and disabled, and is enabled only when the grow tween
				// completes, so a half-grown button can't be tapped.
				button.DisplayObject.Scale = 0;
				button.Enabled = false;
				Tween(button.DisplayObject, new { Scale = 1.0f }, EasingFuncs.BackEaseOut(30), RepeatMode.Once, delayFrames,
					null, null, () =>
					{
						button.DisplayObject.Scale = 1;
						button.Enabled = true;
					});
			}
		}

		/// <summary>
		/// Returns true and shows the countdown when the server time is less than one day after
		/// AppSettings.LastBlendedDate, e.g. last blend 10:00 UTC and server 20:00 UTC is 0.42
		/// days, so it is locked. With no campaign status, the local clock stands in for the server
		/// time.
		/// </summary>
		bool ValidateBlenderLockout()
		{
			CampaignStatus status = App.CampaignStatus;
			if(status == null)
			{
				serverStartTime = DateTime.Now;
				lastBlendTime = AppSettings.LastBlendedDate;
			}
			else
			{
				serverStartTime = status.ServerTime.ToDate();
				lastBlendTime = AppSettings.LastBlendedDate;
			}

			serverStartTime  = serverStartTime.ToUniversalTime();
			localStartTime = DateTime.Now;
			// Reset so the countdown in Update measures from this check.
			elapsed = new TimeSpan();

			DateTime lastBlend = AppSettings.LastBlendedDate;

			if(serverStartTime.Subtract(lastBlend).TotalDays < 1 )
			{
				ShowLockOutTimer();
				return true;
			}
			return false;
		}

		public IEnumerator<IYield> Show()
		{
			blendStartButtonView.Visible = true;
			// Cancels Hide's tweens before starting the opposite ones.
			TweenManager.CancelAll();
			Tween(jugBackground, new { Alpha = 1f }, EasingFuncs.SinEaseIn(40));
			Tween(jugForeground, new { Alpha = 1f }, EasingFuncs.SinEaseIn(40));
			Tween(iceLayer, new { Alpha = 1f }, EasingFuncs.SinEaseIn(40));
			yield return Coroutine.YieldTween(Tween(blenderView, 
				new { Scale = 1.1f, X = blenderPosition.X, Y = blenderPosition.Y }, 
				EasingFuncs.Linear(80)));

			state = BlenderNode.State.Blend;
			// Hide took the UI layer off the view, so it is put back here.
			View.AddChild(uiLayer);

			HideButtons();
			bool locked = ValidateBlenderLockout();

			if(locked)
			{
				ShowButtons();
			}
			else
			{
				if(!AppSettings.BlenderTutorialComplete || 
					(AppSettings.ShowGameVictoryBlenderTutorial && !AppSettings.VictoryBlenderTutorialComplete))
				{
					App.JumpToScreen(AppScreens.BlenderTutorial);
					yield return Coroutine.YieldForFrames(15);
				}

				if(AppSettings.ShowGameVictoryBlenderTutorial)
					AppSettings.ShowGameVictoryBlenderTutorial = false;

				ShowButtons();
				// Frame 1 shows the active button and frame 2 the inactive one shown below
				// MIN_FRUIT_TO_BLEND.
				bool enabled = AppSettings.RescuedFruit >= MIN_FRUIT_TO_BLEND && state == State.Blend;
				touchArea.Enabled = enabled;
				blendStartButtonView.GotoAndStop(enabled ? 1 : 2 );
				blendStartButtonView.Visible = true;
			}

			//make sure they look worried
			List<BlenderFruit> fruitCopy = allFruit.GetRange(0, allFruit.Count);
				foreach(BlenderFruit fruit in fruitCopy)
					fruit.ShowWorried();
		}

		public void Hide(bool tween)
		{
			touchArea.Enabled = false;
			TweenManager.CancelAll();
			// Only Locked has a lockout view on screen to remove.
			if(state == State.Locked)
			{
				lockoutView.RemoveFromParent();
				Remove(hoursField);
				Remove(minutesField);
				Remove(secondsField);
			}
			state = BlenderNode.State.Home;
			if(tween)
			{
				int frames = 40;
				Tween(blenderView, 
					new { Scale = blenderHiddenScale, X = blenderHiddenPosition.X, Y = blenderHiddenPosition.Y }, 
					EasingFuncs.Linear(frames));
				Tween(juiceLayer, new { Y = juiceOffY }, EasingFuncs.SinEaseIn(frames));
				Tween(jugBackground, new { Alpha = 0f }, EasingFuncs.SinEaseIn(frames));
				Tween(jugForeground, new { Alpha = 0f }, EasingFuncs.SinEaseIn(frames));
				Tween(iceLayer, new { Alpha = 0f }, EasingFuncs.SinEaseIn(frames));
			}
			else
			{
				blenderView.Scale = blenderHiddenScale;
				blenderView.Position = blenderHiddenPosition;
				juiceLayer.Y = juiceOffY;
				jugBackground.Alpha = 0;
				jugForeground.Alpha = 0;
				iceLayer.Alpha = 0;
			}
			View.RemoveChild(uiLayer);
		}

		void ShowLockOutTimer()
		{
			// Builds a 70%-black overlay with the countdown, inserted under the UI layer so the
			// back and help buttons stay usable.
			lockoutView = new DisplayObject();
			View.InsertBelow(lockoutView, uiLayer);

			Block1138DisplayObject lockoutBackground = new Block1138DisplayObject(default(Vector2), new Vector2(graphicsEngine.Screen.Width, graphicsEngine.Screen.Height), Color.Black);
			lockoutBackground.Alpha = 0.7f;
			lockoutView.AddChild(lockoutBackground);

			DisplayObject lockoutContent = graphicsEngine.LoadFromTemplate("LockoutView");
			lockoutView.AddChild(lockoutContent);
			AlignToScreen(lockoutContent, Alignment.Centre, Alignment.Centre);
			lockoutContent.Y-=60;

			hoursField = new NumberField(
				lockoutContent["counterH"], "CounterDigit");
			minutesField = new NumberField(
				lockoutContent["counterM"], "CounterDigit");
			secondsField = new NumberField(
				lockoutContent["counterS"], "CounterDigit");
			colon1 = lockoutContent["colon1"];
			colon2 = lockoutContent["colon2"];

			timerContainer = new DisplayObject();
			lockoutContent.AddChild(timerContainer);
			timerContainer.AddChild(hoursField.DisplayObject);
			timerContainer.AddChild(colon1);
			timerContainer.AddChild(minutesField.DisplayObject);
			timerContainer.AddChild(colon2);
			timerContainer.AddChild(secondsField.DisplayObject);
			timerContainer.Visible = false;

			Add(hoursField);
			Add(minutesField);
			Add(secondsField);

			// The digits stay hidden for 75 frames, then get their first values and are centered
			// by shifting left by half their width.
			Dispatch.InFrames(75, () =>
				{
					UpdateLockedOutTimer();
					timerContainer.X = timerContainer.GetBounds(null).Width * (-0.5f);
					timerContainer.Visible = true;
				});

			state = BlenderNode.State.Locked;
		}

		void UpdateLockedOutTimer()
		{
			// Time since the last blend: the gap at the check plus the local time that has passed
			// since.
			TimeSpan remainingTime = serverStartTime.Subtract(lastBlendTime);
			remainingTime = remainingTime.Add(elapsed);
			Logger.Verbose("serverTime", "{0}", serverStartTime.ToString());
			Logger.Verbose("lastBlendTime", "{0}", lastBlendTime.ToString());
			// After a full day the overlay is removed and blending is enabled the same way as in
			// Show.
			if(remainingTime.TotalDays >= 1)
			{
				lockoutView.RemoveFromParent();
				Remove(hoursField);
				Remove(minutesField);
				Remove(secondsField);
				state = BlenderNode.State.Blend;

				bool enabled = AppSettings.RescuedFruit >= MIN_FRUIT_TO_BLEND;
				touchArea.Enabled = enabled;
				blendStartButtonView.GotoAndStop(enabled ? 1 : 2 );
				blendStartButtonView.Visible = true;
			}
			else
			{
				Logger.Verbose("BlenderNode", "{0} : {1} : {2}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);

				// Shows the time left in the day, e.g. 5:20:10 since the last blend displays
				// 18:39:49; single digits get a leading zero.
				string hoursString = (23 - remainingTime.Hours).ToString();
				string minutesString = (59 - remainingTime.Minutes).ToString();
				string secondsString = (59 - remainingTime.Seconds).ToString();
				if(hoursString.Length == 1)
					hoursString = "0"+hoursString;
				if(minutesString.Length == 1)
					minutesString = "0"+minutesString;
				if(secondsString.Length == 1)
					secondsString = "0"+secondsString;
				hoursField.SetValue(hoursString);
				minutesField.SetValue(minutesString);
				secondsField.SetValue(secondsString);

				hoursField.DisplayObject.X = 0;
				// Each colon overlaps the preceding number by 8 units, and each number starts 20
				// units after its colon.
				colon1.X = hoursField.DisplayObject.GetBounds(null).Width-8;
				minutesField.DisplayObject.X = colon1.X + 20;
				colon2.X = minutesField.DisplayObject.X + minutesField.DisplayObject.GetBounds(null).Width-8;
				secondsField.DisplayObject.X = colon2.X + 20;
			}
		}

		/// <summary>
		/// Drops startAmount fruit over the middle half of the jug, each about 30 units above the
		/// one before, with up to 15 units of random lift and a random tilt from -30 to 30.
		/// </summary>
		public void AddFruit()
		{
			if(startAmount > 0)
				Dispatch.InFrames(10, () => PlaySFX(TitleScene.SFX_PREFIX + "FruitDrop"));
			for(int i = 0; i < startAmount; ++i)
			{
				createFruit(new PointF(MilliMath.RandomFloat(bounds.Left + bounds.Width * 0.25f, bounds.Left + bounds.Width * 0.75f), - i * 30f - MilliMath.RandomFloat(15f)), MilliMath.RandomFloat(-30f, 30f));
			}
		}

		public void StartBlending()
		{
			blendStartButtonView.Visible = false;
			View.RemoveChild(uiLayer);

			IsBlending = true;

			// A running juice animation is allowed to finish its current pass, then plays
			// blendStart followed by blendLoop; when idle, blendStart begins at once.
			if(juice.Playing)
			{
				juice.RepeatCount = 0;
				juice.OnComplete = (obj)=>
				{
					juice.GotoAndPlay("blendStart", 0, (obj1)=>
						{
							juice.GotoAndPlay("blendLoop", -1);
						});
				};

			}
			else
			{
				juice.GotoAndPlay("blendStart", 0, (obj)=>
					{
						juice.GotoAndPlay("blendLoop", -1);
					});
			}

			// Raises the juice column to Y 0 over 40 frames, then pulses it between 0 and -20 in a
			// ping-pong.
			Tween(juicePulseLayer, new { Y = 0 }, EasingFuncs.SinEaseOut(40), RepeatMode.Once, 0, null, null, () =>
				Tween(juicePulseLayer, new { Y = -20f }, EasingFuncs.SinEaseInOut(40), RepeatMode.PingPong), true);

			PlaySFX(TitleScene.SFX_PREFIX + "Blending", .5f);

			// One of two scream loops, each with a one-in-two chance.
			string screams = MilliMath.OneChanceIn(2) ? TitleScene.SFX_PREFIX + "BlendScreams_LOOP_opt5" : TitleScene.SFX_PREFIX + "BlendScreams_LOOP_opt6";

			PlaySFX(screams);
		}

		/// <summary>
		/// Bounces only fruit whose Y is below the juice surface when pulse is set, vibrates for 30
		/// frames' worth of time, and with killOne slices one random fruit and drops it from
		/// allFruit; the body stays in the world until the kill sensor catches it.
		/// </summary>
		void PulseFruit(bool pulse, bool killOne)
		{
			foreach(BlenderFruit fruit in allFruit)
			{
				if(pulse && fruit.View.Y > juiceLayer.Y)
					fruit.BlenderBounce();
			}
			IoC.Resolve<IVibrate>().Vibrate((int)(Millipede.Core.TimeManager.DELTA_TIME * 30 *1000));
			if(killOne && allFruit.Count > 0)
			{
				BlenderFruit fruit = allFruit[MilliMath.RandomInt(allFruit.Count)];
				fruit.Slice();
				allFruit.Remove(fruit);
			}
		}

		public void StopBlending()
		{
			IsBlending = false;
			bladeTick = 0;

			blendStartButtonView.Visible = true;

			audioEngine.ClearGroup("Blending");
			audioEngine.ClearGroup("BlendingScreams");

			// Like StartBlending, the current juice pass finishes before blendStop plays.
			juice.RepeatCount = 0;
			juice.OnComplete = (obj)=>
			{
				juice.GotoAndPlay("blendStop", 0, (obj2) =>
					{
					});
			};
			Tween(juicePulseLayer, new { Y = 0 }, EasingFuncs.SinEaseInOut(30), RepeatMode.Once, 0, null, null, null, true);
		}

		IEnumerator<IYield> ScreenSplats(bool isWinner)
		{
			// Three fixed screen spots; splat frames 1 to 3 grow there one after another, 15
			// frames each.
			PointF[] splatPositions = new PointF[]
			{
				new PointF(Screen.Width*0.15f,Screen.Height*.75f),
				new PointF(Screen.Width*0.45f,Screen.Height*.30f),
				new PointF(Screen.Width*0.85f,Screen.Height*.6f),
			};

			for(int i = 0; i < 3; ++i)
			{
				AnimatedDisplayObject clip = graphicsEngine.LibraryManager.LoadFromTemplate("blender_Splats") as AnimatedDisplayObject;
				clip.Scale = 0;
				clip.GotoAndStop(i + 1);
				clip.Position = splatPositions[i];
				View.AddChild(clip);

				PlaySFX(TitleScene.SFX_PREFIX + "BlendSplat");

				yield return Coroutine.YieldTween(Tween(clip, new { Scale = 3.2f }, EasingFuncs.CircEaseIn(15)));
			}

			if(isWinner)
			{
				PlaySFX(TitleScene.SFX_PREFIX + "CouponActivated");
				App.JumpToScreen(AppScreens.CouponWinner);
			}
			else
			{
				// Leaves the start button on its inactive frame for the consolation path.
				blendStartButtonView.GotoAndStop(2);
				App.JumpToScreen(AppScreens.CouponFruitMessage);
			}
		}

		async Task EnterDraw()
		{
			bool isWinner = false;
			int attempts = 0;

			// If the campaign status can't be refreshed, the draw is skipped and the app returns
			// home.
			bool statusChecked = await App.CheckCampaignStatus(true);
			if(!statusChecked)
			{
				App.JumpToScreen(AppScreens.Home);
				return;
			}

			CampaignStatus status = App.CampaignStatus;
			CouponWalletViewModel wallet = IoC.Resolve<CouponWalletViewModel>();

			// With the campaign closed, the fruit is scored instead of drawn; only a successful
			// score records the amount and resets the rescued count, and isWinner stays false, so
			// the consolation screen follows.
			if(status.CampaignClosed)
			{
				if(await wallet.Score(AppSettings.RescuedFruit))
				{
					AppSettings.LastFruitBlended = AppSettings.RescuedFruit;
					AppSettings.RescuedFruit = 0;
				}
			}
			else
			{
				// Up to three draw attempts with a one-second pause after each, stopping at the
				// first win.
				while(!isWinner && attempts < 3)
				{
					isWinner = await wallet.Blend(AppSettings.RescuedFruit, status.ServerTime.ToDate());
					await Task.Delay(1000);
					attempts++;
				}
			}

			AddCoroutine(ScreenSplats(isWinner));
		}

		public override void Update()
		{
			// Made visible so it is drawn into the mask texture, then hidden again so it shows
			// only through the mask.
			blenderContentsLayer.Visible = true;
			base.Update();
			
			if(blenderMask.Visible && maskedLayer != null)
			{
				maskedLayer.Clear();
				maskedLayer.RenderObjectToTexture(blenderContentsLayer, false);
				blenderContentsLayer.Visible = false;
			}

			if(IsBlending)
			{
				if(Progress < 1.0f)
				{
					// Slices on ticks 12, 24 and 30, so three fruit per 30 frames; tick 30 also
					// bounces the fruit below the juice surface.
					bladeTick++;
					if(bladeTick == 30)
					{
						PulseFruit(true, true);
						bladeTick = 0;
					}
					else if(bladeTick % 12 == 0)
					{
						PulseFruit(false, true);
					}

					// Maps Progress onto dial frames 1 to TotalFrames, e.g. 20 frames at Progress
					// 0.5 gives 1 + (int)(0.5 * 19) = frame 10.
					dial.GotoAndStop(1 + (int)(Progress * (dial.TotalFrames - 1)));
				}
				else
				{
					// Runs once: StopBlending clears IsBlending and the touch area is disabled, so
					// blending can't restart before the draw starts on the next frame.
					StopBlending();
					touchArea.CancelTouch();
					touchArea.Enabled = false;
					Dispatch.InFrames(1, async () => 
						{
							await EnterDraw();
						});
				}
			}

			switch(state)
			{
				case BlenderNode.State.Blend:
					// Moves the juice 10% of the remaining distance each frame toward a target set
					// by Progress, e.g. juiceFullY 155 at Progress 0.5 targets 340 - 185 * 0.5 =
					// 247.5.
					juiceLayer.Y += (juiceOnY + (juiceFullY - juiceOnY) * Progress - juiceLayer.Y) * 0.1f;
					break;
				case BlenderNode.State.Locked:
					TimeSpan now = DateTime.Now.Subtract(localStartTime);
					// Compares only the seconds component, so the countdown is redrawn about once
					// per second.
					if(now.Seconds != elapsed.Seconds)
					{
						elapsed = now;
						UpdateLockedOutTimer();
					}
					break;
			}

			// Fixed step each frame, whatever the real frame time.
			simulation.Update(1 / 60f);
		} 

		void onTouchDown(TouchArea touchArea)
		{
			// Records that the player has started blending.
			AppSettings.LastSeenBlendingFruit = true;
			StartBlending();
		}

		void onTouchUp(TouchArea touchArea)
		{
			StopBlending();
		}

		void onTouchCancel(TouchArea touchArea)
		{
			// A cancelled touch stops blending just like a release.
			onTouchUp(touchArea);
		}
	}
}
