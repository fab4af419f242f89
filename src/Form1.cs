/*
 * Runs a full-screen particle animation. The constructor and Form1_Load read settings from the
 * current user's registry key, and bootstrap lays out one PictureBox per screen before entering
 * Mainsub's endless frame loop. Each frame steers particles toward targets chosen by init, grows
 * them through stacked translucent layers drawn in one of fifteen shapes into a shared off-screen
 * buffer, and copies that buffer to every screen. nextspin rerolls the zoom, rotation, shape,
 * spawn pattern and frame-time budget, then reinitialises every particle. Timer1_Tick fires at
 * random intervals to pick a new palette that the displayed colours ease toward.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace SpinCycle
{
	[DesignerGenerated]
	public class Form1 : Form
	{
		/// <summary>
		/// Owns Timer1, so Dispose releases the timer along with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Backing field for Timer1; the property setter moves the Tick handler whenever this is
		/// replaced.
		/// </summary>
		[AccessedThroughProperty("Timer1")]
		private System.Windows.Forms.Timer _Timer1;

		/// <summary>
		/// Screen count taken once at construction; it multiplies the form width in Form1_Load and
		/// bounds every loop over picbox.
		/// </summary>
		private int scre;

		/// <summary>
		/// Drawing scale chosen by nextspin; Mainsub applies it only when it is below 1, so 1 means
		/// no scaling.
		/// </summary>
		private float zoomfactor;

		/// <summary>
		/// Registry value "APC" (default 2); nextspin maps 1 to 5 onto the apcl frame budget and
		/// the mpc particle floor, and any other value leaves both unchanged.
		/// </summary>
		private int P_cull;

		/// <summary>
		/// Frame-time budget in milliseconds; frames slower than this shed particles in Mainsub.
		/// </summary>
		private int apcl;

		/// <summary>
		/// Floor on pointscount * bez; shedding stops once the live count is no longer above it.
		/// </summary>
		private int mpc;

		private DateTime timestamp;

		/// <summary>
		/// Alpha for inner layers, rerolled from 1 to 7 on each spin.
		/// </summary>
		private int opboost;

		private RegistryKey rkey;

		private Random rng;

		private Rectangle rec;

		/// <summary>
		/// Translucent background fill; each render covers the previous picture only partly, so old
		/// layers fade into trails instead of being wiped.
		/// </summary>
		private SolidBrush recbrush;

		private SolidBrush colbrush;

		/// <summary>
		/// Clock text colour, recoloured by Timer1_Tick according to battery state.
		/// </summary>
		private SolidBrush text_col;

		private int lwidth;

		/// <summary>
		/// Current live particle count. The arrays are sized from its starting value of 1800, so
		/// they hold indices 0 to 1800. It shrinks when frames run slow and grows back by 5 only
		/// while below pco - 4, so it never passes pco.
		/// </summary>
		private long pointscount;

		/// <summary>
		/// Full particle count captured in bootstrap; nextspin restores pointscount to it, and the
		/// palette and init loops run up to it.
		/// </summary>
		private int pco;

		/// <summary>
		/// Registry value "Def" (default 7), turned in Form1_Load into the index step between drawn
		/// layers.
		/// </summary>
		private int Pdef;

		private bool allowbez;

		/// <summary>
		/// Text drawn by shape 14; shape 14 is only picked when this is non-empty.
		/// </summary>
		private string messages;

		/// <summary>
		/// Negative growth given to a particle once it passes its size limit, so it shrinks back
		/// toward re-spawn.
		/// </summary>
		private int p_death;

		private PointF[] mypoints;

		private Point mousepos;

		/// <summary>
		/// Per particle: target x, target y, and the size limit; a limit of 0 marks a particle that
		/// is shrinking away.
		/// </summary>
		private int[,] targets;

		/// <summary>
		/// Rotation mode from nextspin; values above 11 make Mainsub recompute spin every frame
		/// from stay.
		/// </summary>
		private int spins;

		/// <summary>
		/// Per particle: current size, and growth added to it each frame.
		/// </summary>
		private double[,] mypntsZ;

		private double[,] speed;

		private int r;

		private int g;

		private int b;

		private int rc;

		private int gc;

		private int bc;

		private double rr;

		private double rg;

		private double rb;

		private int bkg;

		private int ccprob;

		private double stp;

		/// <summary>
		/// red, green and blue hold the palette targets from Timer1_Tick; dred, dgreen and dblue
		/// hold the displayed colours that ease toward them.
		/// </summary>
		private int[] red;

		private int[] green;

		private int[] blue;

		private double[] dred;

		private double[] dgreen;

		private double[] dblue;

		/// <summary>
		/// Chooses the muted colouring with a separate outer-layer alpha (trans2) instead of the
		/// layer-offset colouring.
		/// </summary>
		private bool tranflip;

		private Font fnt;

		/// <summary>
		/// Centre of the drawing surface; init uses it for spawn points and Mainsub rotates and
		/// scales about it.
		/// </summary>
		private int cpx;

		private int cpy;

		/// <summary>
		/// Toggled by alternating spawn patterns so that consecutive particles start from opposite
		/// sides.
		/// </summary>
		private bool flipflop;

		private bool cycle;

		/// <summary>
		/// Shape style 0 to 14 used by Mainsub's drawing switch.
		/// </summary>
		private int shapes;

		private int cd;

		private int xx;

		private int yy;

		/// <summary>
		/// Index stride through the particles in Mainsub; nextspin resets it to 1.
		/// </summary>
		private int bez;

		/// <summary>
		/// Counts mouse-move events before the move-to-exit test is armed.
		/// </summary>
		private int movetrigger;

		/// <summary>
		/// Drawing size; Mainsub compares setresx with the form width to detect a resize.
		/// </summary>
		private int setresx;

		private int setresy;

		/// <summary>
		/// Spawn pattern 0 to 21 used by init.
		/// </summary>
		private int spawntype;

		/// <summary>
		/// false while the processed range is growing, true while it is draining toward the next
		/// spin.
		/// </summary>
		private bool loopd;

		/// <summary>
		/// Upper index of particles processed this frame; it grows or shrinks by birthrate each
		/// frame.
		/// </summary>
		private double loopy;

		private string opstring;

		private int brightness;

		private double ColIntesity;

		/// <summary>
		/// Registry value "hold" (default 4); Mainsub turns it into 801 + hold * 300.
		/// </summary>
		private int hold;

		/// <summary>
		/// Degrees added to the buffer's rotation each frame until the next transform reset.
		/// </summary>
		private double spin;

		/// <summary>
		/// Frames drawn between renders; each of those frames adds another rotation and scale step.
		/// </summary>
		private int blur;

		private double birthrate;

		/// <summary>
		/// Frames spent with the full range processed; after 1500, draining begins.
		/// </summary>
		private int stay;

		/// <summary>
		/// Depth in size units of the layer stack drawn for each particle.
		/// </summary>
		private int thick;

		private int trans2;

		private int tblur;

		private PowerStatus power;

		private BatteryChargeStatus bl;

		private float blP;

		private string bls;

		private BufferedGraphicsContext myContext;

		private BufferedGraphics mybuff;

		private int coltmp;

		/// <summary>
		/// One picture box per screen, seven slots in all.
		/// </summary>
		private PictureBox[] picbox;

		/// <summary>
		/// Index of the screen whose size defines the buffer and the picture boxes.
		/// </summary>
		private int screennum;

		/// <summary>
		/// Cycles 0 to 3 to send or draw successive particles in four directions for spawn patterns
		/// 13 and 14.
		/// </summary>
		private int fourway;

		/// <summary>
		/// Rewires Tick whenever the timer instance is replaced.
		/// </summary>
		internal virtual System.Windows.Forms.Timer Timer1
		{
			[DebuggerNonUserCode]
			get
			{
				return _Timer1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			[DebuggerNonUserCode]
			set
			{
				// Unhooking from the old timer before hooking the new one keeps Timer1_Tick
				// attached to only the current instance.
				EventHandler value2 = Timer1_Tick;
				if (_Timer1 != null)
				{
					_Timer1.Tick -= value2;
				}
				_Timer1 = value;
				if (_Timer1 != null)
				{
					_Timer1.Tick += value2;
				}
			}
		}

		/// <summary>
		/// The handlers are wired and the fields initialised before InitializeComponent starts
		/// Timer1, so a tick finds rng and the colour arrays already allocated.
		/// </summary>
		public Form1()
		{
			base.KeyDown += Form1_KeyDown;
			Load += Form1_Load;
			base.MouseClick += Form1_MouseClick;
			base.MouseMove += Form1_MouseMove;
			scre = Screen.AllScreens.Length;
			zoomfactor = 1f;
			timestamp = DateTime.Now;
			opboost = 1;
			// Opens the settings key, creating it if it is absent, so the GetValue calls always
			// fall back to their defaults on first run.
			rkey = Registry.CurrentUser.CreateSubKey("Software\\SpinCycle");
			rng = new Random();
			rec = default(Rectangle);
			recbrush = new SolidBrush(Color.White);
			colbrush = new SolidBrush(Color.Aqua);
			text_col = new SolidBrush(Color.DimGray);
			pointscount = 1800L;
			pco = 0;
			Pdef = Conversions.ToInteger(rkey.GetValue("Def", 7));
			allowbez = Conversions.ToBoolean(rkey.GetValue("bez", false));
			messages = Conversions.ToString(rkey.GetValue("msg", "ü"));
			p_death = -1;
			mousepos = default(Point);
			// The per-particle arrays all take length pointscount + 1, because every loop over
			// them runs to pco inclusive.
			targets = new int[(int)(pointscount + 1L), 3];
			mypntsZ = new double[(int)(pointscount + 1L), 2];
			speed = new double[(int)(pointscount + 1L), 2];
			bkg = 0;
			stp = 0.5;
			red = new int[(int)(pointscount + 1L)];
			green = new int[(int)(pointscount + 1L)];
			blue = new int[(int)(pointscount + 1L)];
			dred = new double[(int)(pointscount + 1L)];
			dgreen = new double[(int)(pointscount + 1L)];
			dblue = new double[(int)(pointscount + 1L)];
			tranflip = false;
			flipflop = false;
			cycle = false;
			bez = 1;
			movetrigger = 0;
			loopd = false;
			loopy = 2.0;
			brightness = 15;
			ColIntesity = 0.4;
			blur = 2;
			birthrate = 2.0;
			stay = 0;
			thick = 16;
			trans2 = 1;
			tblur = 2;
			power = SystemInformation.PowerStatus;
			bls = null;
			myContext = new BufferedGraphicsContext();
			coltmp = 0;
			picbox = new PictureBox[7];
			screennum = 0;
			fourway = -1;
			// Timer1 starts here with a 10 ms interval; its ticks only run when the message loop
			// is pumped.
			InitializeComponent();
		}

		/// <summary>
		/// Disposes the component container, which holds Timer1, before the base form.
		/// </summary>
		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Sets up a borderless, topmost window hidden from the taskbar, and an enabled 10 ms
		/// timer.
		/// </summary>
		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.Timer1 = new System.Windows.Forms.Timer(this.components);
			base.SuspendLayout();
			this.Timer1.Enabled = true;
			this.Timer1.Interval = 10;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			base.AutoValidate = AutoValidate.Disable;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			base.ClientSize = new System.Drawing.Size(109, 80);
			base.ControlBox = false;
			base.FormBorderStyle = FormBorderStyle.None;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.Name = "Form1";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.SizeGripStyle = SizeGripStyle.Hide;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Form1";
			base.TopMost = true;
			base.ResumeLayout(false);
		}

		/// <summary>
		/// A right click starts a new spin; any other button ends the application.
		/// </summary>
		private void Form1_MouseClick(object sender, MouseEventArgs e)
		{
			// Resetting the counter re-arms the grace period before mouse movement can exit.
			movetrigger = 0;
			if (e.Button == MouseButtons.Right)
			{
				nextspin();
			}
			else
			{
				exits();
			}
		}

		/// <summary>
		/// The first 16 move events only record the cursor. After that the recorded position stops
		/// updating, so a total drift of more than 20 pixels on either axis from it exits.
		/// </summary>
		private void Form1_MouseMove(object sender, MouseEventArgs e)
		{
			if (movetrigger > 15)
			{
				if (Math.Abs(mousepos.X - Cursor.Position.X) > 20 | Math.Abs(mousepos.Y - Cursor.Position.Y) > 20)
				{
					exits();
				}
			}
			else
			{
				movetrigger++;
				mousepos = Cursor.Position;
			}
		}

		/// <summary>
		/// Enter is ignored, Backspace starts a new spin, and any other key exits.
		/// </summary>
		private void Form1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				return;
			}
			if (e.KeyCode == Keys.Back)
			{
				movetrigger = 0;
				nextspin();
				return;
			}
			exits();
		}

		/// <summary>
		/// The form first spans the primary screen height and scre times its width, and stays
		/// hidden until Mainsub calls Show.
		/// </summary>
		private void Form1_Load(object sender, EventArgs e)
		{
			base.Top = 0;
			base.Left = 0;
			base.Height = checked(Screen.PrimaryScreen.Bounds.Height);
			base.Width = checked(Screen.PrimaryScreen.Bounds.Width * scre);
			mousepos = Cursor.Position;
			Hide();
			mypoints = new PointF[checked((int)(pointscount + 1L))];
			int pdefBase = 0;
			// Trace of the layer step: 6 gives 20 - 12 = 8, 7 gives 19 - 14 = 5, 8 gives 18 - 16 =
			// 2, and any other value gives 0 - 2 * Pdef.
			switch (Pdef)
			{
			case 6:
				pdefBase = 20;
				break;
			case 7:
				pdefBase = 19;
				break;
			case 8:
				pdefBase = 18;
				break;
			}
			Pdef = checked(pdefBase - Pdef * 2);
			// Displayed colours start as random noise, so the first frames fade from noise toward
			// the first palette.
			for (int i = 0; i <= pointscount; i++)
			{
				dred[i] = rng.Next(256);
				dgreen[i] = rng.Next(256);
				dblue[i] = rng.Next(256);
			}
			P_cull = Conversions.ToInteger(rkey.GetValue("APC", 2));
			recbrush.Color = Color.FromArgb(24, bkg, bkg, bkg);
			setresx = base.Width;
			setresy = base.Height;
			cycle = Conversions.ToBoolean(rkey.GetValue("cycle", false));
			hold = Conversions.ToInteger(rkey.GetValue("hold", 4));
			// Each test is a case-sensitive substring search in the first argument: "c" shows
			// Form2, "s" starts the animation, and "p" exits.
			string[] commandLineArgs = Environment.GetCommandLineArgs();
			if (commandLineArgs.Length > 1)
			{
				if (Strings.InStr(commandLineArgs[1], "c", CompareMethod.Binary) > 0)
				{
					My.MyProject.Forms.Form2.Show();
					base.TopMost = true;
					WindowState = FormWindowState.Minimized;
					My.MyProject.Forms.Form2.Show();
				}
				if (Strings.InStr(commandLineArgs[1], "s", CompareMethod.Binary) > 0)
				{
					base.TopMost = true;
					WindowState = FormWindowState.Normal;
					bootstrap();
				}
				if (Strings.InStr(commandLineArgs[1], "p", CompareMethod.Binary) > 0)
				{
					exits();
				}
			}
			else
			{
				base.TopMost = true;
				bootstrap();
			}
			// This point is reached only with an argument, because bootstrap never returns and
			// Mainsub loops forever. The "c" path then pumps events forever so Form2 stays
			// responsive.
			if (Strings.InStr(commandLineArgs[1], "c", CompareMethod.Binary) > 0)
			{
				while (true)
				{
					Application.DoEvents();
				}
			}
			// Reached only when an argument matched none of c, s or p, so the animation runs by
			// default.
			WindowState = FormWindowState.Normal;
			bootstrap();
		}

		/// <summary>
		/// Builds the per-screen picture boxes. All boxes share the size of the smallest screen,
		/// and each is centred inside its own screen's slot.
		/// </summary>
		private void configDisplay()
		{
			BackColor = Color.Black;
			Cursor.Hide();
			FormBorderStyle = FormBorderStyle.None;
			base.Left = Screen.AllScreens[0].Bounds.Left;
			base.Top = Screen.AllScreens[0].Bounds.Top;
			int minHeight;
			checked
			{
				// A screen replaces the current pick only if it is both narrower and shorter.
				// Screen 0 always wins first against the 999999 starting values.
				int totalWidth = 0;
				minHeight = 999999;
				int minWidth = 999999;
				for (int i = 0; i <= scre - 1; i++)
				{
					if (Screen.AllScreens[i].Bounds.Width < minWidth && Screen.AllScreens[i].Bounds.Height < minHeight)
					{
						screennum = i;
						minHeight = Screen.AllScreens[i].Bounds.Height;
						minWidth = Screen.AllScreens[i].Bounds.Width;
					}
				}
				// The form's width becomes the sum of all screen widths, and its height becomes
				// the virtual screen height.
				for (int i = 0; i <= scre - 1; i++)
				{
					totalWidth += Screen.AllScreens[i].Bounds.Width;
					picbox[i] = new PictureBox
					{
						BorderStyle = BorderStyle.None,
						Width = minWidth,
						Height = minHeight,
						Parent = this
					};
					picbox[i].MouseMove += Form1_MouseMove;
					picbox[i].Click += Picbox_Click;
				}
				base.Width = totalWidth;
				base.Height = SystemInformation.VirtualScreen.Height;
				totalWidth = 0;
				// Trace: screens of 1920x1080 then 1280x1024 give boxes of 1280x1024; the first
				// sits at left (1920 - 1280) / 2 = 320, top (1080 - 1024) / 2 = 28; the second
				// sits at left 1920.
				for (int i = 0; i <= scre - 1; i++)
				{
					picbox[i].Left = totalWidth;
					if (Screen.AllScreens[i].Bounds.Width > minWidth)
					{
						picbox[i].Left = (int)Math.Round((double)picbox[i].Left + (double)(Screen.AllScreens[i].Bounds.Width - minWidth) / 2.0);
					}
					if (Screen.AllScreens[i].Bounds.Height > minHeight)
					{
						picbox[i].Top = (int)Math.Round((double)(Screen.AllScreens[i].Bounds.Height - minHeight) / 2.0);
					}
					totalWidth += Screen.AllScreens[i].Bounds.Width;
					Controls.Add(picbox[i]);
				}
			}
			BringToFront();
			base.TopMost = true;
			// Every box has the same size, so box 0 gives the drawing size.
			setresx = picbox[0].Width;
			setresy = picbox[0].Height;
		}

		/// <summary>
		/// Order matters: pco must hold the full count before Mainsub runs nextspin, which
		/// initialises indices 0 to pco. Mainsub never returns.
		/// </summary>
		private void bootstrap()
		{
			Cursor.Hide();
			My.MyProject.Forms.Form2.Dispose();
			base.TopMost = true;
			pco = checked((int)pointscount);
			configDisplay();
			Mainsub();
		}

		/// <summary>
		/// Restores the cursor and drops topmost before ending the whole application.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private void exits()
		{
			Cursor.Show();
			base.TopMost = false;
			ProjectData.EndApp();
		}

		/// <summary>
		/// Resets one particle: its start point and target by spawntype, a size limit, a starting
		/// size of 16, a random growth rate and a random velocity. pos arrives boxed, so every
		/// index and every arithmetic use goes through the late-bound Conversions and Operators
		/// helpers.
		/// </summary>
		public void init(object pos)
		{
			checked
			{
				// lifeBias raises the odds of the 60% lifespan cut below; patterns that never set
				// it (10, 11, 13, 14) keep 0.
				int lifeRange;
				int lifeBias = 0;
				int onScreen = 1;
				// Trace: a setresx of 1920 gives 66; narrow displays are raised to 27 further
				// down, so Next(24, lifeRange) always has a valid range.
				lifeRange = (int)Math.Round((double)setresx / 29.0);
				switch (spawntype)
				{
				// Pattern 0 spawns at the centre and aims within 5% of the width and 10% of the
				// height of it; its bias is 40 + 1800 * 0.01 = 58.
				case 0:
					lifeBias = (int)Math.Round(40.0 + (double)pointscount * 0.01);
					mypoints[Conversions.ToInteger(pos)] = new PointF(cpx, cpy);
					targets[Conversions.ToInteger(pos), 0] = rng.Next((int)Math.Round((double)cpx - (double)setresx * 0.05), (int)Math.Round((double)cpx + (double)setresx * 0.05));
					targets[Conversions.ToInteger(pos), 1] = rng.Next((int)Math.Round((double)cpy - (double)setresy * 0.1), (int)Math.Round((double)cpy + (double)setresy * 0.1));
					break;
				// Pattern 1 alternates between a point near the top right and a point near the
				// bottom left, each aimed at the horizontal centre line.
				case 1:
					flipflop = !flipflop;
					lifeBias = 12;
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)setresx - (double)setresx * 0.1), (float)((double)cpy * 0.2));
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx * 1.65);
						targets[Conversions.ToInteger(pos), 1] = cpy;
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx * 0.25), (float)((double)setresy - (double)setresy * 0.1));
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx * 0.35);
						targets[Conversions.ToInteger(pos), 1] = cpy;
					}
					break;
				// Pattern 2 spreads start points across the full width near the centre line and
				// targets within 40 pixels of the centre column.
				case 2:
					lifeBias = 30;
					mypoints[Conversions.ToInteger(pos)] = new PointF(cpx + rng.Next(-cpx - 10, cpx + 11), cpy + rng.Next((int)Math.Round(-(double)cpy * 0.025), (int)Math.Round((double)cpy * 0.025)));
					targets[Conversions.ToInteger(pos), 0] = rng.Next(cpx - 40, cpx + 40);
					targets[Conversions.ToInteger(pos), 1] = cpy + rng.Next((int)Math.Round(-(double)cpy * 0.75), (int)Math.Round((double)cpy * 0.75));
					break;
				// Pattern 3 spawns within a few pixels of the centre and targets anywhere up to
				// 100 pixels beyond the edges.
				case 3:
					lifeBias = 10;
					mypoints[Conversions.ToInteger(pos)] = new PointF(cpx + rng.Next(-15, 11), cpy + rng.Next(-15, 11));
					targets[Conversions.ToInteger(pos), 0] = rng.Next(-100, setresx + 100);
					targets[Conversions.ToInteger(pos), 1] = rng.Next(-100, setresy + 100);
					break;
				case 4:
					lifeBias = 20;
					flipflop = !flipflop;
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx * 0.5), (float)((double)cpy * 0.5));
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx * 1.5), (float)((double)cpy * 1.5));
					}
					targets[Conversions.ToInteger(pos), 0] = cpx;
					targets[Conversions.ToInteger(pos), 1] = cpy;
					break;
				// Pattern 5 makes mirrored particles that start on their own targets at 65% and
				// 35% of the way across, so they mainly grow in place.
				case 5:
				{
					int offsetX = (int)Math.Round((double)cpx * 0.65);
					int offsetY = (int)Math.Round((double)cpy * 0.65);
					lifeBias = (int)Math.Round(40.0 + (double)pointscount * 0.01);
					flipflop = !flipflop;
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF(offsetX, offsetY);
						targets[Conversions.ToInteger(pos), 0] = offsetX;
						targets[Conversions.ToInteger(pos), 1] = offsetY;
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)setresx - (double)offsetX), (float)((double)setresy - (double)offsetY));
						targets[Conversions.ToInteger(pos), 0] = setresx - offsetX;
						targets[Conversions.ToInteger(pos), 1] = setresy - offsetY;
					}
					break;
				}
				case 6:
					flipflop = !flipflop;
					lifeBias = 30;
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF(cpx - 20, (float)((double)setresy - (double)setresy * 0.1));
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx * 1.2);
						targets[Conversions.ToInteger(pos), 1] = cpy;
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx * 0.8), (float)((double)setresy - (double)setresy * 0.1));
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx * 1.25);
						targets[Conversions.ToInteger(pos), 1] = cpy;
					}
					break;
				// Pattern 7 places particles on the left or right edge at a height proportional to
				// their index, so index pos lands at setresy * pos / pointscount, and aims them at
				// the centre.
				case 7:
					lifeBias = (int)Math.Round(20.0 + (double)pointscount * 0.01);
					flipflop = !flipflop;
					targets[Conversions.ToInteger(pos), 1] = cpy;
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)].X = setresx;
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)setresx * 0.5);
						mypoints[Conversions.ToInteger(pos)].Y = Conversions.ToSingle(Operators.MultiplyObject((double)setresy / (double)pointscount, pos));
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)].X = 0f;
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)setresx * 0.5);
						mypoints[Conversions.ToInteger(pos)].Y = Conversions.ToSingle(Operators.MultiplyObject((double)setresy / (double)pointscount, pos));
					}
					break;
				case 8:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					flipflop = !flipflop;
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)].X = (float)((double)cpx + (double)cpx * 0.15);
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx - (double)cpx * 0.15);
						mypoints[Conversions.ToInteger(pos)].Y = Conversions.ToSingle(Operators.MultiplyObject((double)setresy / (double)pointscount, pos));
						targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy + (double)cpy * 0.25);
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)].X = (float)((double)cpx - (double)cpx * 0.15);
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx + (double)cpx * 0.15);
						targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy - (double)cpy * 0.25);
						mypoints[Conversions.ToInteger(pos)].Y = Conversions.ToSingle(Operators.MultiplyObject((double)setresy / (double)pointscount, pos));
					}
					break;
				// Sine and cosine add at most one pixel, so pattern 9 particles start at the
				// centre with tiny index-dependent offsets.
				case 9:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					mypoints[Conversions.ToInteger(pos)].X = (float)((double)cpx - Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.5), pos))));
					mypoints[Conversions.ToInteger(pos)].Y = (float)((double)cpy - Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.75), pos))));
					targets[Conversions.ToInteger(pos), 0] = cpx;
					targets[Conversions.ToInteger(pos), 1] = cpy;
					break;
				// Pattern 10 uses the index as an angle in radians. Trace for pos 0: the start is
				// (1.5 * cpx, cpy) and the target is (cpx + 0.55 * cpy, cpy).
				case 10:
					targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpy * 0.55 * Math.Cos(Conversions.ToDouble(pos)) + (double)cpx);
					targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy * 0.55 * Math.Sin(Conversions.ToDouble(pos)) + (double)cpy);
					mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx * 0.5 * Math.Cos(Conversions.ToDouble(pos)) + (double)cpx), (float)((double)cpy * 0.5 * Math.Sin(Conversions.ToDouble(pos)) + (double)cpy));
					break;
				// Pattern 11 aims along the index angle at a random radius below 0.75 * cpy,
				// starting on a 0.75-scaled ellipse.
				case 11:
					targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)rng.Next((int)Math.Round((double)cpy * 0.75)) * Math.Cos(Conversions.ToDouble(pos)) + (double)cpx);
					targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)rng.Next((int)Math.Round((double)cpy * 0.75)) * Math.Sin(Conversions.ToDouble(pos)) + (double)cpy);
					mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx * 0.75 * Math.Cos(Conversions.ToDouble(pos)) + (double)cpx), (float)((double)cpy * 0.75 * Math.Sin(Conversions.ToDouble(pos)) + (double)cpy));
					break;
				case 12:
					flipflop = !flipflop;
					lifeBias = 102;
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx - (double)cpx * 0.25), (float)((double)cpx - (double)cpy * 0.25));
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx * 1.25);
						targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy * 1.25);
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)].X = Conversions.ToSingle(Operators.SubtractObject(setresx, pos));
						mypoints[Conversions.ToInteger(pos)].Y = (float)((double)cpx - (double)cpy * 1.85);
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx * 0.25);
						targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy * 0.25);
					}
					break;
				// Pattern 13 launches every particle from the centre; fourway runs 0, 1, 2, 3, 0
				// and sends successive particles up, down, left and right.
				case 13:
					if (fourway >= 3)
					{
						fourway = -1;
					}
					fourway++;
					mypoints[Conversions.ToInteger(pos)] = new PointF(cpx, cpy);
					switch (fourway)
					{
					case 0:
						targets[Conversions.ToInteger(pos), 0] = cpx;
						targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy * 0.25);
						break;
					case 1:
						targets[Conversions.ToInteger(pos), 0] = cpx;
						targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy * 1.75);
						break;
					case 2:
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx * 0.25);
						targets[Conversions.ToInteger(pos), 1] = cpy;
						break;
					case 3:
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx * 1.75);
						targets[Conversions.ToInteger(pos), 1] = cpy;
						break;
					}
					break;
				// Pattern 14 reverses pattern 13: it starts at the four points and converges on
				// the centre.
				case 14:
					if (fourway >= 3)
					{
						fourway = -1;
					}
					fourway++;
					targets[Conversions.ToInteger(pos), 0] = cpx;
					targets[Conversions.ToInteger(pos), 1] = cpy;
					switch (fourway)
					{
					case 0:
						mypoints[Conversions.ToInteger(pos)] = new PointF(cpx, (float)((double)cpy * 0.25));
						break;
					case 1:
						mypoints[Conversions.ToInteger(pos)] = new PointF(cpx, (float)((double)cpy * 1.75));
						break;
					case 2:
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx * 0.25), cpy);
						break;
					case 3:
						mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx * 1.75), cpy);
						break;
					}
					break;
				// Patterns 15 to 18 use sine and cosine as offsets of at most one pixel; 15 and 17
				// aim at within one pixel of the origin, and 17 and 18 also start there.
				case 15:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx + Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.75), pos)))), (float)((double)cpy + Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.5), pos)))));
					targets[Conversions.ToInteger(pos), 0] = (int)Math.Round(Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.5), pos))));
					targets[Conversions.ToInteger(pos), 1] = (int)Math.Round(Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.75), pos))));
					break;
				case 16:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					mypoints[Conversions.ToInteger(pos)] = new PointF((float)((double)cpx + Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.85), pos)))), (float)((double)cpy + Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.75), pos)))));
					targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx + Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.75), pos))));
					targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy + Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.85), pos))));
					break;
				case 17:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					mypoints[Conversions.ToInteger(pos)].X = (float)Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.75), pos)));
					mypoints[Conversions.ToInteger(pos)].Y = (float)Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.5), pos)));
					targets[Conversions.ToInteger(pos), 0] = (int)Math.Round(Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.5), pos))));
					targets[Conversions.ToInteger(pos), 1] = (int)Math.Round(Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.75), pos))));
					break;
				case 18:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					mypoints[Conversions.ToInteger(pos)].X = (float)Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.75), pos)));
					mypoints[Conversions.ToInteger(pos)].Y = (float)Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.5), pos)));
					targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)cpx + Math.Sin(Conversions.ToDouble(Operators.AddObject(cpx * ((double)cpx * 0.5), pos))));
					targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy + Math.Cos(Conversions.ToDouble(Operators.AddObject(cpy * ((double)cpy * 0.75), pos))));
					break;
				// Pattern 19 wraps the index into the height 2 * cpy and uses the form's Height
				// for the x positions, with flipflop toggled after use.
				case 19:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)].X = (float)((double)Height * 0.75);
						targets[Conversions.ToInteger(pos), 0] = 0;
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)].X = Height;
						targets[Conversions.ToInteger(pos), 0] = (int)Math.Round((double)Height * 0.25);
					}
					mypoints[Conversions.ToInteger(pos)].Y = Conversions.ToSingle(Operators.ModObject(pos, cpy * 2));
					targets[Conversions.ToInteger(pos), 1] = Conversions.ToInteger(Operators.ModObject(pos, cpy * 2));
					flipflop = !flipflop;
					break;
				// Pattern 20 wraps twice the index into the form width and alternates the start
				// height between 75% of 2 * cpx and the bottom.
				case 20:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					if (!flipflop)
					{
						mypoints[Conversions.ToInteger(pos)].Y = (float)((double)(cpx * 2) * 0.75);
						targets[Conversions.ToInteger(pos), 1] = 0;
					}
					else
					{
						mypoints[Conversions.ToInteger(pos)].Y = (float)(cpy * 2);
						targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)(cpy * 2) * 0.25);
					}
					mypoints[Conversions.ToInteger(pos)].X = Conversions.ToSingle(Operators.ModObject(Operators.MultiplyObject(pos, 2), Width));
					targets[Conversions.ToInteger(pos), 0] = Conversions.ToInteger(Operators.ModObject(Operators.MultiplyObject(pos, 2), Width));
					flipflop = !flipflop;
					break;
				// Pattern 21 wraps the index times 2.5 into the width to spread particles
				// horizontally around the centre line.
				case 21:
					lifeBias = (int)Math.Round(10.0 + (double)pointscount * 0.01);
					mypoints[Conversions.ToInteger(pos)].X = Conversions.ToSingle(Operators.ModObject(Operators.MultiplyObject(pos, 2.5), cpx * 2));
					mypoints[Conversions.ToInteger(pos)].Y = (float)((double)cpy - Math.Sin(Conversions.ToDouble(Operators.MultiplyObject(cpy, Operators.MultiplyObject(cpy, pos)))));
					targets[Conversions.ToInteger(pos), 0] = Conversions.ToInteger(Operators.ModObject(Operators.MultiplyObject(pos, 2.5), cpx * 2));
					targets[Conversions.ToInteger(pos), 1] = (int)Math.Round((double)cpy - Math.Cos(Conversions.ToDouble(Operators.MultiplyObject(cpy, Operators.MultiplyObject(cpy, pos)))));
					break;
				}
				// onScreen runs from 1 to 3: one plus each target axis that lies on the drawing
				// surface; it scales the lifespan below.
				if (targets[Conversions.ToInteger(pos), 0] > 0 && targets[Conversions.ToInteger(pos), 0] < setresx + 1)
				{
					onScreen++;
				}
				if (targets[Conversions.ToInteger(pos), 1] > 0 && targets[Conversions.ToInteger(pos), 1] < setresy + 1)
				{
					onScreen++;
				}
				if (lifeRange < 26)
				{
					lifeRange = 27;
				}
				// Trace: Next gives 50, onScreen is 3 and the factor is 1.00, so the limit is 150.
				// With a bias of 30 the threshold is 120 to 170, so 150 may be cut to 90.
				targets[Conversions.ToInteger(pos), 2] = (int)Math.Round((double)rng.Next(24, lifeRange) * ((double)onScreen * ((double)rng.Next(80, 121) * 0.01)));
				if (targets[Conversions.ToInteger(pos), 2] > rng.Next(150, 201) - lifeBias)
				{
					targets[Conversions.ToInteger(pos), 2] = (int)Math.Round((double)targets[Conversions.ToInteger(pos), 2] * 0.6);
				}
				mypntsZ[Conversions.ToInteger(pos), 0] = 16.0;
				// Growth falls in [0, 0.5); draws above 0.3 are halved, so the final rate never
				// exceeds 0.3.
				mypntsZ[Conversions.ToInteger(pos), 1] = rng.NextDouble() * 0.5;
				if (mypntsZ[Conversions.ToInteger(pos), 1] > 0.3)
				{
					mypntsZ[Conversions.ToInteger(pos), 1] = mypntsZ[Conversions.ToInteger(pos), 1] * 0.5;
				}
				// Each velocity component lies in [-6, 7), an integer from -6 to 6 plus a
				// fraction.
				speed[Conversions.ToInteger(pos), 0] = rng.NextDouble() + (double)rng.Next(-6, 7);
				speed[Conversions.ToInteger(pos), 1] = rng.NextDouble() + (double)rng.Next(-6, 7);
			}
		}

		/// <summary>
		/// Sets up the buffer and fonts, fades the screen, starts the first spin, then loops
		/// forever. Each frame steers, grows and draws the processed particles, adjusts the live
		/// range, and every blur + 1 frames fades and renders the buffer to all screens.
		/// </summary>
		private void Mainsub()
		{
			rec.Width = picbox[screennum].Width;
			rec.Height = picbox[screennum].Height;
			int fontSize = (int)Math.Round(1.0 + (double)picbox[screennum].Width / 80.0);
			fnt = new Font("Microsoft Sans Serif", fontSize, FontStyle.Regular);
			cpx = (int)Math.Round((double)picbox[screennum].Width * 0.5);
			cpy = (int)Math.Round((double)picbox[screennum].Height * 0.5);
			// The buffer is allocated against box 0's graphics but rendered explicitly into each
			// box's own graphics.
			Graphics buffTarget = picbox[0].CreateGraphics();
			mybuff = myContext.Allocate(buffTarget, rec);
			mybuff.Graphics.CompositingMode = CompositingMode.SourceOver;
			mybuff.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
			mybuff.Graphics.SmoothingMode = SmoothingMode.None;
			mybuff.Graphics.InterpolationMode = InterpolationMode.Low;
			ccprob = 140;
			int frames = 0;
			int alpha = 1;
			int thickness = 32;
			Pen pen = new Pen(colbrush.Color);
			int colorOffset = 0;
			// One translucent tint and then 50 renders of a 16-alpha background fill fade the
			// chosen screen toward the background.
			recbrush.Color = Color.FromArgb(16, 232, 152, 198);
			mybuff.Graphics.FillRectangle(recbrush, rec);
			recbrush.Color = Color.FromArgb(16, bkg, bkg, bkg);
			int fade = 1;
			do
			{
				mybuff.Graphics.FillRectangle(recbrush, rec);
				using (Graphics screenGraphics = picbox[screennum].CreateGraphics())
				{
					mybuff.Render(screenGraphics);
				}
				fade++;
			}
			while (fade <= 50);
			r = rng.Next(256);
			rc = rng.Next(256);
			rr = rng.NextDouble();
			g = rng.Next(256);
			gc = rng.Next(256);
			rg = rng.NextDouble();
			b = rng.Next(256);
			bc = rng.Next(256);
			rb = rng.NextDouble();
			// The message font comes from the registry value "font", sized at 2% of the box width.
			int msgFontSize = (int)Math.Round((double)picbox[screennum].Width * 0.02);
			string msgFontName = Conversions.ToString(rkey.GetValue("font", "Webdings"));
			Font msgFont = new Font(msgFontName, msgFontSize, FontStyle.Bold);
			Stopwatch frameWatch = new Stopwatch();
			Stopwatch waitWatch = new Stopwatch();
			movetrigger = 0;
			// Trace: the default 4 gives 801 + 1200 = 2001. The resize path re-reads the raw
			// value, so the conversion is never applied twice.
			hold = 801 + hold * 300;
			// nextspin resets mybuff's transform, so it must run after the buffer is allocated.
			nextspin();
			tranflip = false;
			Show();
			while (true)
			{
				frameWatch.Start();
				frames++;
				// Particles above loopy are skipped this frame, which is how new ones seem to be
				// born and old ones drained.
				int lastPoint = (int)Math.Round(loopy);
				for (int i = 0; i <= lastPoint; i += bez)
				{
					double growth = mypntsZ[i, 1];
					double size = mypntsZ[i, 0];
					double dx = targets[i, 0] - mypoints[i].X;
					double dy = targets[i, 1] - mypoints[i].Y;
					// Only growing particles move: each gets 0.01 more speed along its dominant
					// axis toward the target, plus 0.005 on both axes. Dying particles had their
					// speed zeroed and stay put.
					if (growth > 0.0)
					{
						if (Math.Abs(dx) > Math.Abs(dy))
						{
							if (dx >= 0.0)
							{
								speed[i, 0] += 0.01;
							}
							else
							{
								speed[i, 0] -= 0.01;
							}
						}
						else if (Math.Abs(dx) < Math.Abs(dy))
						{
							if (dy >= 0.0)
							{
								speed[i, 1] += 0.01;
							}
							else
							{
								speed[i, 1] -= 0.01;
							}
						}
						if (dx >= 0.0)
						{
							speed[i, 0] += 0.005;
						}
						else
						{
							speed[i, 0] -= 0.005;
						}
						if (dy >= 0.0)
						{
							speed[i, 1] += 0.005;
						}
						else
						{
							speed[i, 1] -= 0.005;
						}
						mypoints[i].X = (float)((double)mypoints[i].X + speed[i, 0]);
						mypoints[i].Y = (float)((double)mypoints[i].Y + speed[i, 1]);
					}
					mypntsZ[i, 0] += growth;
					size += growth;
					// Passing the limit freezes the particle, switches it to the negative p_death
					// growth and marks it with limit 0.
					if (size > (double)targets[i, 2])
					{
						speed[i, 0] = 0.0;
						speed[i, 1] = 0.0;
						mypntsZ[i, 1] = p_death;
						targets[i, 2] = 0;
					}
					int px = (int)Math.Round(Conversion.Int(mypoints[i].X));
					int py = (int)Math.Round(Conversion.Int(mypoints[i].Y));
					int sizeInt = (int)Math.Round(Conversion.Int(size));
					// Each displayed channel moves 0.4 per frame toward its palette target.
					if (dred[i] > (double)red[i])
					{
						dred[i] -= 0.4;
					}
					if (dred[i] < (double)red[i])
					{
						dred[i] += 0.4;
					}
					if (dgreen[i] > (double)green[i])
					{
						dgreen[i] -= 0.4;
					}
					if (dgreen[i] < (double)green[i])
					{
						dgreen[i] += 0.4;
					}
					if (dblue[i] > (double)blue[i])
					{
						dblue[i] -= 0.4;
					}
					if (dblue[i] < (double)blue[i])
					{
						dblue[i] += 0.4;
					}
					// thickness restarts from thick for each particle but shrinks across layers in
					// some branches, which shifts the alpha threshold for later layers.
					thickness = thick;
					int firstLayer = (int)Math.Round(size - (double)thickness);
					int lastLayer = (int)Math.Round(size);
					int layerStep = Pdef;
					// The step can be negative, so the loop condition picks the direction. Trace:
					// size 40, thick 16, Pdef 5 gives layers 24, 29, 34 and 39.
					for (int layer = firstLayer; layerStep >= 0 ? layer <= lastLayer : layer >= lastLayer; layer += layerStep)
					{
						// Trace continued: the threshold is 40 + 5 - 16 = 29, so layers 24 and 29
						// use opboost and layers 34 and 39 use alpha 1.
						if ((double)layer > size + (double)Pdef - (double)thickness)
						{
							alpha = 1;
						}
						else
						{
							alpha = opboost;
						}
						// With tranflip, layers at or above size - Pdef use trans2 instead; in the
						// trace that is only layer 39.
						if (tranflip && (double)layer >= size - (double)Pdef)
						{
							alpha = trans2;
						}
						// Layers below 2 end the stack, so a shrinking particle stops drawing
						// layers below size 2.
						if (layer < 2)
						{
							break;
						}
						// On displays narrower than 1600 pixels, half and thickness shrink by 25%
						// and side is 70% of the layer instead of 75%.
						int half = (int)Math.Round((double)layer * 0.5);
						int side;
						if (setresx < 1600)
						{
							thickness = (int)Math.Round((double)thickness * 0.75);
							half = (int)Math.Round((double)half * 0.75);
							side = (int)Math.Round((double)layer * 0.7);
						}
						else
						{
							side = (int)Math.Round((double)layer * 0.75);
						}
						if (tranflip)
						{
							colbrush.Color = Color.FromArgb(alpha, (int)Math.Round(Math.Abs(20.0 + dred[i] * 0.8)), (int)Math.Round(Math.Abs(20.0 + dgreen[i] * 0.8)), (int)Math.Round(Math.Abs(20.0 + dblue[i] * 0.8)));
						}
						else
						{
							// Trace: layer 29 with Pdef 5 gives an offset of 29, added to each
							// channel modulo 255, so deeper layers shift hue.
							colorOffset = (int)Math.Round((double)layer / (double)Pdef * 5.0);
							colbrush.Color = Color.FromArgb(alpha, (int)Math.Round((dred[i] + (double)colorOffset) % 255.0), (int)Math.Round((dgreen[i] + (double)colorOffset) % 255.0), (int)Math.Round((dblue[i] + (double)colorOffset) % 255.0));
						}
						long ellipseOffset;
						// Each shape case uses continue to skip the message text after the switch;
						// only shape 14 reaches it.
						switch (shapes)
						{
						case 0:
							pen.Width = 2f;
							if ((double)layer >= size - (double)Pdef + 1.0)
							{
								pen.Color = Color.FromArgb(alpha, 8, 8, 8);
								mybuff.Graphics.DrawRectangle(pen, px - half, py - half, side, side);
							}
							pen.Color = colbrush.Color;
							mybuff.Graphics.FillRectangle(colbrush, px - half, py - half, side, side);
							continue;
						case 1:
							pen.Width = 1f;
							if ((double)layer >= size - (double)Pdef + 1.0)
							{
								thickness = (int)Math.Round((double)thickness * 1.2);
								pen.Color = Color.FromArgb(16 + (14 - Pdef), (int)Math.Round(dred[i]), (int)Math.Round(255.0 - dgreen[i]), blue[i]);
								mybuff.Graphics.DrawEllipse(pen, px - half, py - half, side, side);
							}
							else
							{
								pen.Color = colbrush.Color;
								mybuff.Graphics.FillEllipse(colbrush, px - half, py - half, side, side);
							}
							continue;
						case 2:
							thickness = (int)Math.Round((double)thickness * 0.95);
							mybuff.Graphics.FillRectangle(colbrush, px, py, half - thickness, half * 3);
							mybuff.Graphics.FillRectangle(colbrush, px, py, half * 3, half - thickness);
							continue;
						case 3:
							pen.Color = colbrush.Color;
							pen.Width = (float)(2.0 + (double)layer / (double)Pdef - (double)thick / (double)Pdef);
							if (Pdef < 4)
							{
								pen.Width = (float)(1.0 + (double)pen.Width * 0.5);
							}
							mybuff.Graphics.DrawRectangle(pen, px - half, py + side - half, half, side);
							continue;
						case 4:
							thickness = (int)Math.Round((double)thickness * 0.9);
							if ((double)layer >= size - (double)Pdef + 1.0)
							{
								pen.Width = 3f;
								pen.Color = Color.FromArgb(8, (int)Math.Round(255.0 - dred[i]), (int)Math.Round(255.0 - dgreen[i]), (int)Math.Round(255.0 - dblue[i]));
								mybuff.Graphics.DrawRectangle(pen, px - half, py - half, side * 2, side - thickness);
							}
							else
							{
								mybuff.Graphics.FillRectangle(colbrush, px - half, py - half, side * 2, side - thickness);
							}
							continue;
						case 5:
							ellipseOffset = (long)Math.Round((double)half * 0.75);
							mybuff.Graphics.FillEllipse(colbrush, (float)(px - ellipseOffset), (float)(py - ellipseOffset), (float)half, (float)side);
							mybuff.Graphics.FillEllipse(colbrush, px, py, side, half);
							continue;
						case 6:
							mybuff.Graphics.FillRectangle(colbrush, px + 1 - half, py + 1 - half, half, half);
							mybuff.Graphics.FillRectangle(colbrush, px - 1, py - 1, half, half);
							continue;
						case 7:
						{
							int boxSize = (int)Math.Round(10.0 + (double)side * 0.5);
							mybuff.Graphics.FillRectangle(colbrush, px - half, py - half, boxSize, boxSize);
							continue;
						}
						case 8:
							thickness = (int)Math.Round((double)thickness * 0.9);
							mybuff.Graphics.FillRectangle(colbrush, px - half, py - half, side * 2, side - thickness);
							continue;
						// Shape 9 sizes its ellipse from the rounded velocity, 8 + 10 per unit of
						// speed on each axis.
						case 9:
							ellipseOffset = (long)Math.Round((double)half * 0.75);
							mybuff.Graphics.FillEllipse(colbrush, (float)(px - ellipseOffset), (float)(py - ellipseOffset), (float)(8 + 10 * Convert.ToInt32(speed[i, 0])), (float)(8 + 10 * Convert.ToInt32(speed[i, 1])));
							mybuff.Graphics.FillEllipse(colbrush, px, py, 10, 10);
							continue;
						case 10:
							if ((double)layer > size - (double)(Pdef + 3))
							{
								colbrush.Color = Color.FromArgb(3, (int)Math.Round((64.0 + dred[i]) % 255.0), (int)Math.Round((55.0 + dgreen[i]) % 255.0), (int)Math.Round((64.0 + dblue[i]) % 255.0));
							}
							else
							{
								colbrush.Color = Color.FromArgb(1, (int)Math.Round(dred[i]), (int)Math.Round(dgreen[i]), (int)Math.Round(dblue[i]));
							}
							mybuff.Graphics.FillEllipse(colbrush, px - half, py - half, side, side);
							continue;
						// coltmp wraps twice the layer into 0 to 64. Trace: layer 40 gives 80 % 65
						// = 15.
						case 11:
							colbrush.Color = Color.FromArgb(alpha, colbrush.Color.R, colbrush.Color.G, colbrush.Color.B);
							coltmp = layer * 2 % 65;
							mybuff.Graphics.FillEllipse(colbrush, px - (int)Math.Round((double)coltmp * 0.5), py - (int)Math.Round((double)coltmp * 0.5), coltmp, coltmp);
							continue;
						case 12:
							coltmp = layer * 2 % 65;
							mybuff.Graphics.FillRectangle(colbrush, px - (int)Math.Round((double)coltmp * 0.5), py - (int)Math.Round((double)coltmp * 0.5), coltmp, coltmp);
							continue;
						case 13:
							colbrush.Color = Color.FromArgb(alpha, 255 - colbrush.Color.R, 255 - colbrush.Color.G, 255 - colbrush.Color.B);
							mybuff.Graphics.FillRectangle(colbrush, px, py - half * 2, (int)Math.Round((double)(side - thickness) * 0.5), side);
							colbrush.Color = Color.FromArgb(alpha, colbrush.Color.R, colbrush.Color.G, colbrush.Color.B);
							mybuff.Graphics.FillEllipse(colbrush, px, py - half * 2, (int)Math.Round((double)(side - thickness) * 0.5), side);
							continue;
						case 14:
							break;
						default:
							continue;
						}
						// The message is drawn only on the outermost layers, those within Pdef + 3
						// of the size, with alpha raised by 4.
						if ((double)layer > size - (double)(Pdef + 3))
						{
							colbrush.Color = Color.FromArgb(alpha + 4, colbrush.Color.R, colbrush.Color.G, colbrush.Color.B);
							mybuff.Graphics.DrawString(messages, msgFont, colbrush, (float)(px - half), (float)(py - half));
						}
					}
					// A shrinking particle is re-spawned once it falls below size 8, as is any
					// particle more than 20 pixels off the drawing surface.
					if (targets[i, 2] == 0 && sizeInt < 8)
					{
						init(i);
					}
					if (mypoints[i].X < -20f || mypoints[i].X > (float)(setresx + 20))
					{
						init(i);
					}
					if (mypoints[i].Y < -20f || mypoints[i].Y > (float)(setresy + 20))
					{
						init(i);
					}
				}
				// loopd flips from growth to draining, and draining moves at least 1.1 indices per
				// frame.
				if (!loopd)
				{
					loopy += birthrate;
				}
				else
				{
					if (birthrate < 1.0)
					{
						birthrate = 1.0;
					}
					loopy -= birthrate + 0.1;
				}
				// loopy is pinned at the full count, and stay counts frames there; after 1500,
				// draining starts.
				if (loopy >= (double)(pointscount - 1))
				{
					loopy = pointscount;
					stay++;
					if (stay > 1500)
					{
						stay = 0;
						loopd = true;
					}
				}
				// Once draining brings loopy below 20, a new spin starts, and nextspin leaves
				// loopd false so growth resumes.
				if (loopy < 20.0 && loopd)
				{
					nextspin();
				}
				// These transforms compose onto the previous frame's until ResetTransform. With
				// blur 2, frames draw at 0, 1 and 2 steps of spin and zoom before the buffer is
				// faded and shown.
				mybuff.Graphics.TranslateTransform(cpx, cpy);
				// For modes above 11, spin is recomputed every frame. Trace with hold 2001: stay 0
				// gives -2001 degrees and stay 800 gives -1901.
				if (spins > 11)
				{
					spin = (double)stay * 0.125 - (double)hold;
				}
				if (zoomfactor < 1f)
				{
					mybuff.Graphics.ScaleTransform(zoomfactor, zoomfactor);
				}
				mybuff.Graphics.RotateTransform((float)spin);
				mybuff.Graphics.TranslateTransform(-cpx, -cpy);
				// Fading, clock text and rendering happen only once per blur + 1 frames; DoEvents
				// here is the only place input and timer ticks get processed.
				if (frames > blur)
				{
					mybuff.Graphics.ResetTransform();
					mybuff.Graphics.FillRectangle(recbrush, rec);
					opstring = bls + DateAndTime.TimeString;
					// The clock text's x position depends on shapes and blur, and its y on
					// birthrate. Trace: width 1920, text width 100, shapes 2, blur 1 gives 1922 -
					// (110 + 20) = 1792.
					int textWidth = (int)Math.Round((double)mybuff.Graphics.MeasureString(opstring, fnt, Width).Width);
					if ((double)stay > (double)hold * 0.5)
					{
						textWidth += 10;
					}
					if (opstring.Length > 1)
					{
						mybuff.Graphics.DrawString(opstring, fnt, text_col, (float)((double)(rec.Width + shapes) - ((double)textWidth * 1.1 + (double)((blur + 9) * shapes))), (float)((double)rec.Height - (50.0 + birthrate * 10.0)));
					}
					for (int screen = 0; screen <= scre - 1; screen++)
					{
						using (Graphics screenGraphics = picbox[screen].CreateGraphics())
						{
							mybuff.Render(screenGraphics);
						}
					}
					opstring = null;
					Application.DoEvents();
					frames = 0;
					ccprob = rng.Next(80, 180);
				}
				// On average once every ccprob frames, Timer1 is rescheduled to fire in 0.8 to 3
				// seconds, which brings the next palette change.
				if (rng.Next(ccprob) == 91)
				{
					Timer1.Stop();
					Timer1.Interval = rng.Next(800, 3000);
					Timer1.Start();
				}
				// On a width change, the sizes and centre are recomputed, the fonts and buffer are
				// disposed, and setup restarts through another Mainsub call that runs its own
				// endless loop.
				if (setresx != Width)
				{
					setresx = Width;
					setresy = Height;
					cpx = (int)Math.Round((double)Width * 0.5);
					cpy = (int)Math.Round((double)Height * 0.5);
					int swap = yy;
					yy = xx;
					xx = swap;
					fnt.Dispose();
					msgFont.Dispose();
					mybuff.Dispose();
					buffTarget.Dispose();
					hold = Conversions.ToInteger(rkey.GetValue("hold", 4));
					movetrigger = 0;
					Mainsub();
				}
				frameWatch.Stop();
				double elapsed = frameWatch.ElapsedMilliseconds;
				// Trace: with apcl 26, elapsed 34 and bez 1, sixteen particles are dropped from
				// both the count and loopy. Counts below 5 get 4 back.
				if (elapsed > (double)apcl)
				{
					if (pointscount * bez > mpc)
					{
						pointscount = (long)Math.Round((double)pointscount - Math.Abs((elapsed - (double)apcl) * 2.0 * (double)bez));
						loopy -= (elapsed - (double)apcl) * 2.0 * (double)bez;
						if (pointscount < 5)
						{
							pointscount += 4L;
							loopy += 4.0;
						}
					}
				}
				else if (elapsed < 10.0)
				{
					// Fast frames are padded by busy-waiting; each round spins for 3000 Stopwatch
					// ticks, whose length in time depends on Stopwatch.Frequency.
					int waits = (int)Math.Round(10.0 - elapsed);
					for (int k = 1; k <= waits; k++)
					{
						waitWatch.Start();
						double waitStart = waitWatch.ElapsedTicks;
						while ((double)waitWatch.ElapsedTicks <= waitStart + 3000.0)
						{
						}
						waitWatch.Reset();
					}
					// After a padded frame, the count regrows by 5 only while the range is pinned
					// (stay between 1 and 999).
					if (stay < 1000 && stay > 0 && pointscount < pco - 4)
					{
						pointscount += 5L;
						loopy += 5.0;
					}
					waitWatch.Stop();
				}
				else if (pointscount < pco - 4 && stay < 1000)
				{
					// Frames between 10 ms and the budget regrow the count by 5 while stay is
					// below 1000.
					pointscount += 5L;
					loopy += 5.0;
				}
				frameWatch.Reset();
			}
		}

		/// <summary>
		/// Picks a new palette target for every particle and refreshes the clock colour and battery
		/// text. Mainsub's per-frame easing turns the jump into a gradual colour change.
		/// </summary>
		private void Timer1_Tick(object sender, EventArgs e)
		{
			ColIntesity = (double)rng.Next(2, 6) * 0.1;
			brightness = rng.Next(35, 80);
			rc = rng.Next(256);
			gc = rng.Next(256);
			bc = rng.Next(256);
			// Each channel's slope per index is a random tenth from 0 to 0.8 plus a fraction, so
			// it ranges up to about 1.8.
			stp = (double)rng.Next(9) * 0.1;
			rr = stp + rng.NextDouble();
			stp = (double)rng.Next(9) * 0.1;
			rg = stp + rng.NextDouble();
			stp = (double)rng.Next(9) * 0.1;
			rb = stp + rng.NextDouble();
			// Values 0 to 90 and 101 to 104 select fixed ramps; 91 to 100 and 105 to 250 use the
			// generated ramp in the final branch.
			int palette = rng.Next(251);
			checked
			{
				if (palette >= 0 && palette <= 30)
				{
					for (int i = 0; i <= pco; i++)
					{
						red[i] = 0;
						green[i] = 20;
						blue[i] = (50 + i) % 255;
					}
				}
				else if (palette >= 31 && palette <= 60)
				{
					for (int i = 0; i <= pco; i++)
					{
						red[i] = (50 + i) % 255;
						green[i] = 2;
						blue[i] = 20;
					}
				}
				else if (palette >= 61 && palette <= 90)
				{
					for (int i = 0; i <= pco; i++)
					{
						red[i] = i % 255;
						green[i] = 128;
						blue[i] = 255;
					}
				}
				else if (palette == 101)
				{
					// A grey ramp: index 1800 gives 55 + 180 = 235.
					for (int i = 0; i <= pco; i++)
					{
						red[i] = (int)Math.Round(55.0 + (double)i * 0.1);
						green[i] = (int)Math.Round(55.0 + (double)i * 0.1);
						blue[i] = (int)Math.Round(55.0 + (double)i * 0.1);
					}
				}
				else if (palette == 102)
				{
					for (int i = 0; i <= pco; i++)
					{
						red[i] = (64 + i) % 255;
						green[i] = 30;
						blue[i] = 20;
						if (red[i] < 64)
						{
							red[i] += 64;
						}
					}
				}
				else if (palette == 103)
				{
					for (int i = 0; i <= pco; i++)
					{
						red[i] = 0;
						green[i] = (100 + i) % 255;
						blue[i] = 0;
						if (green[i] < 100)
						{
							green[i] += 100;
						}
					}
				}
				else if (palette == 104)
				{
					for (int i = 0; i <= pco; i++)
					{
						red[i] = 0;
						green[i] = 20;
						blue[i] = (64 + i) % 255;
						if (blue[i] < 84)
						{
							blue[i] += 84;
						}
					}
				}
				else
				{
					// Channels above 250 are scaled by ColIntesity (0.2 to 0.5) until all are
					// below 256. Trace: rc 200, rr 0.5, index 200 gives 300, scaled by 0.3 to 90.
					// Colours darker than 50 on every channel get brightness added.
					for (int i = 0; i <= pco; i++)
					{
						r = (int)Math.Round((double)rc + (double)i * rr);
						g = (int)Math.Round((double)gc + (double)i * rg);
						b = (int)Math.Round((double)bc + (double)i * rb);
						do
						{
							if (r > 250)
							{
								r = (int)Math.Round((double)r * ColIntesity);
							}
							if (g > 250)
							{
								g = (int)Math.Round((double)g * ColIntesity);
							}
							if (b > 250)
							{
								b = (int)Math.Round((double)b * ColIntesity);
							}
							if (r < 50 && g < 50 && b < 50)
							{
								r += brightness;
								g += brightness;
								b += brightness;
							}
						}
						while (r >= 256 || g >= 256 || b >= 256);
						red[i] = r;
						green[i] = g;
						blue[i] = b;
					}
				}
				// The switch matches exact status values, so a status that combines several flags
				// falls to the default colour.
				bl = power.BatteryChargeStatus;
				if (bl != BatteryChargeStatus.NoSystemBattery)
				{
					blP = power.BatteryLifePercent;
					bls = null;
					switch (bl)
					{
					case BatteryChargeStatus.Charging:
						text_col.Color = Color.BlueViolet;
						break;
					case BatteryChargeStatus.Low:
						text_col.Color = Color.Goldenrod;
						if (blP < 0.11)
						{
							text_col.Color = Color.OrangeRed;
						}
						if (blP < 0.15)
						{
							bls = "Low Battery! " + Conversions.ToString(blP * 100f) + "%  ";
						}
						break;
					// BatteryLifePercent is a fraction, so below 0.05 means under 5%, and at
					// critical status the application exits.
					case BatteryChargeStatus.Critical:
						text_col.Color = Color.OrangeRed;
						bls = "Low Battery! " + Conversions.ToString(blP * 100f) + "%  ";
						if (blP < 0.05)
						{
							exits();
						}
						break;
					default:
						text_col.Color = Color.DimGray;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Rerolls every per-spin setting and re-spawns all particles; it runs at startup, after
		/// each drained cycle, and on right click or Backspace.
		/// </summary>
		private void nextspin()
		{
			Focus();
			BringToFront();
			GC.Collect();
			opboost = rng.Next(1, 8);
			checked
			{
				// Cases 3 and 4 both mean no scaling. In case 1, draws that reach 0.98 wrap
				// around: 0.95 + 0.1 = 1.05 gives 0.07.
				switch (rng.Next(7))
				{
				case 0:
					zoomfactor = 0.66f;
					break;
				case 1:
					zoomfactor = (float)((rng.NextDouble() + 0.1) % 0.98);
					break;
				case 2:
					zoomfactor = 0.5f;
					break;
				case 3:
				case 4:
					zoomfactor = 1f;
					break;
				case 5:
					zoomfactor = 0.75f;
					break;
				case 6:
					zoomfactor = 0.82f;
					break;
				}
				// The count returns to full and a new birthrate between 1 and 11 is chosen for the
				// growth phase.
				stay = 0;
				pointscount = pco;
				birthrate = (double)rng.Next(1, 10) + rng.NextDouble();
				trans2 = rng.Next(4, 22);
				loopd = !loopd;
				mybuff.Graphics.ResetTransform();
				// Shape 14 needs message text: cycling wraps at 15 when there is text and at 14
				// otherwise, and random picks use the matching range.
				if (cycle)
				{
					shapes++;
					if (messages.Length > 0)
					{
						if (shapes == 15)
						{
							shapes = 0;
						}
					}
					else if (shapes == 14)
					{
						shapes = 0;
					}
				}
				else if (messages.Length > 0)
				{
					shapes = rng.Next(0, 15);
				}
				else
				{
					shapes = rng.Next(0, 14);
				}
				// Modes 12 and 13 fall to the default, where spin is left to Mainsub's per-frame
				// formula, so the sign flip below has no lasting effect on them.
				spins = rng.Next(14);
				switch (spins)
				{
				case 0:
					spin = 45.0;
					blur = 1;
					thick = 48;
					break;
				case 1:
					spin = 7.6;
					blur = 1;
					thick = 8 * rng.Next(1, 4);
					break;
				case 2:
					spin = 10.0;
					blur = rng.Next(1, 4);
					thick = 56 - 4 * blur;
					break;
				case 3:
					blur = 2;
					spin = 120.0;
					thick = 8 * rng.Next(3, 7);
					break;
				case 4:
					blur = 2;
					spin = 25.0;
					thick = 40;
					break;
				case 5:
					blur = rng.Next(1, 4);
					spin = 36.0;
					thick = 12;
					break;
				case 6:
					blur = 2;
					spin = rng.Next(361);
					thick = 48;
					break;
				case 7:
					blur = 2;
					spin = 33 * rng.Next(1, 3);
					thick = rng.Next(1, 7) * 8;
					break;
				case 8:
					blur = 3;
					spin = rng.Next(1, 15) * 12;
					thick = rng.Next(2, 6) * 12;
					break;
				case 9:
					blur = 3;
					spin = 90 * rng.Next(1, 4);
					thick = 36;
					break;
				case 10:
					blur = 3;
					spin = 8.0;
					thick = 30;
					break;
				case 11:
					blur = rng.Next(1, 4);
					thick = rng.Next(4, 9) * rng.Next(2, 4);
					spin = 0.0;
					break;
				default:
					if (spins >= 12)
					{
						blur = 3;
						thick = 8 * rng.Next(2, 4);
					}
					break;
				}
				tblur = blur;
				if (rng.Next(2) == 1)
				{
					spin = 0.0 - spin;
				}
				// Picks one of init's 22 spawn patterns.
				spawntype = rng.Next(22);
				if (rng.Next(3) == 0)
				{
					tranflip = true;
				}
				else
				{
					tranflip = false;
				}
				// Shrink speed for dying particles, from -1 to -10 per frame.
				p_death = -rng.Next(1, 11);
				// Trace: P_cull 2 with blur 2 gives a 26 ms budget and a floor of 150 particles.
				switch (P_cull)
				{
				case 1:
					apcl = 31 - blur;
					mpc = (int)Math.Round(200.0 / (double)bez);
					break;
				case 2:
					apcl = 28 - blur;
					mpc = (int)Math.Round(150.0 / (double)bez);
					break;
				case 3:
					apcl = 26 - blur;
					mpc = (int)Math.Round(100.0 / (double)bez);
					break;
				case 4:
					apcl = 21;
					mpc = (int)Math.Round(100.0 / (double)bez);
					break;
				case 5:
					apcl = 18;
					mpc = (int)Math.Round(100.0 / (double)bez);
					break;
				}
				bez = 1;
				// Every particle up to pco is re-spawned, so no old geometry carries into the new
				// spin.
				for (int i = 0; i <= pco; i++)
				{
					init(i);
				}
				lwidth = rng.Next(6, 19);
				loopd = false;
			}
		}

		/// <summary>
		/// Routes clicks on any screen's picture box to the form's click handler, so they exit or
		/// start a new spin the same way.
		/// </summary>
		[DebuggerStepThrough]
		private void Picbox_Click(object sender, EventArgs e)
		{
			Form1_MouseClick(sender, (MouseEventArgs)e);
		}
	}
}
