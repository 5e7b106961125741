/*
 * xUnit tests for the Meteor game form. The constructor resets the game's static fields, builds a
 * form and stops its timer, so the game moves only when a test calls Tick, which runs timer_Tick
 * once per step. Keys, painting and private state are reached by reflection through Get, Set, Call
 * and Key. Answer polls from a second timer for the modal box a step opens and presses one of its
 * buttons. Paint runs OnPaint and returns the game's own back buffer for pixel checks.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Each test drives the game's own Meteor form: its private members through reflection,
// and a message box, which blocks, answered from a timer that ticks while it is open.
public class MeteorTests : IDisposable
{
    /// <summary>
    /// Static is included so Get and Set also reach the game's static fields; for those, the game
    /// argument is ignored, so Set works in the constructor while game is still null.
    /// </summary>
    private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private Meteor game;
    private string caption, message; // of the last message box
    /// <summary>
    /// Whether the game timer was running while the last message box was open, so tests can check
    /// that the game pauses.
    /// </summary>
    private bool timerWhileOpen;

    public MeteorTests()
    {
        // the static fields outlive one form: each test starts from the values that the game starts with
        foreach (string name in new[] { "destroy", "setDownLeft", "setDownRight", "resetUpLeft", "resetUpRight", "timeCount", "meteorNumber" })
        {
            Set(name, 0);
        }
        Set("meteorSpeed", 4);
        Set("missilesNum", 4);
        Set("apolloFlag", true);
        game = new Meteor();
        // With the real timer stopped, only Tick advances the game, so positions after each step
        // are exact.
        GameTimer.Stop();
    }

    public void Dispose()
    {
        GameTimer.Stop();
        game.Dispose();
    }

    [Fact]
    public void StartOpensTheWindowAndPaintsTheField()
    {
        Bitmap field = null;
        // Main blocks in its own loop, so the checks run from this timer 200 ms later on the same
        // thread. The test form is swapped for the one Main opened, and that form is closed so the
        // Invoke call can return.
        var look = new Timer { Interval = 200 };
        look.Tick += delegate
        {
            look.Stop();
            game.Dispose();
            game = Application.OpenForms.OfType<Meteor>().First();
            GameTimer.Stop();
            field = Paint();
            game.Close();
        };
        look.Start();
        typeof(Meteor).GetMethod("Main", All).Invoke(null, null);

        Assert.Equal("ミーティャ王 Ver1.2", game.Text);
        Assert.Equal(new Size(640, 480), game.ClientSize);
        Assert.Equal(32, game.Icon.Width);
        Assert.Equal(new Point(304, 448), Where(Base));
        Assert.Equal(Color.Blue.ToArgb(), field.GetPixel(320, 470).ToArgb()); // the base
        Assert.Equal(Color.Black.ToArgb(), field.GetPixel(320, 300).ToArgb()); // the background
        // Looks for a strongly red pixel anywhere in x 500..639, y 10..49 rather than at one fixed
        // point.
        Assert.Contains(Enumerable.Range(500, 140), x => Enumerable.Range(10, 40).Any(y => field.GetPixel(x, y).R > 200 && field.GetPixel(x, y).G < 50)); // SCORE, METEOR
    }

    [Fact]
    public void ArrowKeysMoveTheBaseWhileHeldAndWrapAround()
    {
        int x = Base.X;
        Key("OnKeyDown", Keys.Left);
        Tick(2);
        // Two ticks moved it 20, so each held tick moves the base 10.
        Assert.Equal(x - 20, Base.X);
        Key("OnKeyUp", Keys.Left);
        Tick(2); // the tick that sees the key up still moves it
        Assert.Equal(x - 30, Base.X);

        // From X 5, a step of 10 would reach -5; the test expects it to wrap to 640. From 635, a
        // step right would reach 645 and wraps to 0.
        Base.X = 5;
        Key("OnKeyDown", Keys.Left);
        Tick(1);
        Assert.Equal(640, Base.X);
        Key("OnKeyUp", Keys.Left);
        Tick(1);
        Base.X = 635;
        Key("OnKeyDown", Keys.Right);
        Tick(1);
        Assert.Equal(0, Base.X);
        Key("OnKeyUp", Keys.Right);
        // One tick still moves it after key up (0 to 10); the second leaves it there.
        Tick(2);
        Assert.Equal(10, Base.X);
    }

    [Fact]
    public void SpaceFiresUpToFourMissilesThatRiseAndLeaveAtTheTop()
    {
        for (int i = 0; i < 4; ++i)
        {
            Key("OnKeyDown", Keys.Space);
        }
        // The constructor set missilesNum to 4, so the fifth shot is refused.
        Assert.False(game.Fire());
        ArrayList missiles = List("earthMissiles");
        Assert.Equal(4, missiles.Count);
        MeteorIcon missile = (MeteorIcon)missiles[0];
        Assert.Equal(new Point(Base.X, Base.Y - 32 + 20), Where(missile));
        Tick(1);
        // A missile starts 12 above the base (-32 + 20) and rises 5 per tick.
        Assert.Equal(Base.Y - 32 + 15, missile.Y);

        missiles.Clear();
        // At -27 one tick takes it to -32 and it is kept; the second tick removes it.
        missiles.Add(new MeteorIcon(missile.Image, 100, -27));
        Tick(1);
        Assert.Single(missiles);
        Tick(1);
        Assert.Empty(missiles);
    }

    [Fact]
    public void MeteorsAppearUpToTenFallDriftAndLeaveTheField()
    {
        ArrayList meteors = List("MeteorArray");
        meteors.Add(NewMeteor(100, 0));
        meteors.Add(NewMeteor(100, 0));
        Tick(1);
        Assert.Equal(1, Get("meteorNumber"));
        Assert.Equal(3, meteors.Count);
        // Each meteor falls 4 per tick and drifts 2 sideways, one right and one left.
        Assert.Equal(new Point(102, 4), Where(meteors[0]));
        Assert.Equal(new Point(98, 4), Where(meteors[1]));
        Assert.Equal(4, ((MeteorIcon)meteors[2]).Y); // the new one, at the top

        while (meteors.Count < 9)
        {
            meteors.Add(NewMeteor(300, 100));
        }
        // the tenth leaves on the left, on the right, at the bottom; none is added while ten fly
        foreach (Point exit in new[] { new Point(1, 100), new Point(611, 100), new Point(300, 478) })
        {
            meteors.Add(NewMeteor(exit.X, exit.Y));
            Tick(1);
            // The tenth meteor is dropped on the same tick. meteorNumber staying at 1 shows no new
            // meteor was added while ten were flying.
            Assert.Equal(9, meteors.Count);
        }
        Assert.Equal(1, Get("meteorNumber"));
    }

    [Fact]
    public void AMissileThatMeetsAMeteorDestroysBothAndScores()
    {
        ArrayList missiles = List("earthMissiles");
        List("MeteorArray").Add(NewMeteor(100, 200));
        missiles.Add(new MeteorIcon((Image)Get("earthMissileImage"), 110, 220));
        missiles.Add(new MeteorIcon((Image)Get("earthMissileImage"), 400, 220));
        // Painting, not ticking, finds the hit: only the overlapping missile at (110, 220) goes
        // with the meteor, and the one at x 400 stays.
        Bitmap field = Paint();
        Assert.Empty(List("MeteorArray"));
        Assert.Single(missiles);
        Assert.Equal(1, Get("destroy"));
        Assert.Equal(Color.Orange.ToArgb(), field.GetPixel(101, 230).ToArgb()); // the explosion
    }

    [Fact]
    public void F2AndF3SetTheMeteorSpeedAndF4AllowsEightMissiles()
    {
        MeteorIcon meteor = NewMeteor(100, 0);
        List("MeteorArray").Add(meteor);
        Key("OnKeyDown", Keys.F2);
        Tick(1);
        // F2 makes meteors fall 6 per tick (0 to 6); after F3 they fall 4 (6 to 10).
        Assert.Equal(6, meteor.Y);
        Key("OnKeyDown", Keys.F3);
        Tick(1);
        Assert.Equal(10, meteor.Y);

        Key("OnKeyDown", Keys.F4);
        // After F4, eight shots succeed and the ninth fails.
        for (int i = 0; i < 8; ++i)
        {
            Assert.True(game.Fire());
        }
        Assert.False(game.Fire());
    }

    [Fact]
    public void F1ShowsTheManualWithTheGamePaused()
    {
        GameTimer.Start();
        Answer("OK", () => Key("OnKeyDown", Keys.F1));
        Assert.Equal("マニュアル", caption);
        Assert.Contains("F4キー", message);
        // The box found the timer stopped, and it runs again once OK is pressed.
        Assert.False(timerWhileOpen);
        Assert.True(GameTimer.Enabled);
    }

    [Fact]
    public void AMeteorOnTheBaseAsksToGoOnAndYesStartsAgain()
    {
        // The step takes timeCount to 1400; the expected text 1分10秒 is 70 seconds, which is 20
        // ticks a second.
        Set("timeCount", 1399);
        Set("destroy", 3);
        Set("setDownLeft", 1);
        List("MeteorArray").Add(NewMeteor(Base.X, Base.Y - 8));
        // A fired missile and a non-zero setDownLeft let the test check that Yes clears and resets
        // them.
        game.Fire();
        GameTimer.Start();
        Answer("Yes", () => Tick(1));
        Assert.Equal("応答", caption);
        Assert.Contains("経過時間： 1分10秒", message);
        Assert.False(timerWhileOpen);
        Assert.True(GameTimer.Enabled);
        Assert.Empty(List("MeteorArray"));
        Assert.Empty(List("earthMissiles"));
        foreach (string name in new[] { "destroy", "meteorNumber", "timeCount", "setDownLeft" })
        {
            Assert.Equal(0, Get(name));
        }
    }

    [Fact]
    public void AMeteorOnTheBaseAndNoEndsTheGame()
    {
        // The form is shown so that ending the game after No has an open window to close.
        game.Show();
        // One step gives 200 ticks, shown as 10秒 at 20 ticks a second.
        Set("timeCount", 199);
        List("MeteorArray").Add(NewMeteor(Base.X, Base.Y - 8));
        Answer("No", () => Tick(1));
        Application.DoEvents(); // takes the quit message of Application.Exit off the queue
        Assert.Contains("経過時間： 10秒", message);
        Assert.True(game.IsDisposed);
    }

    [Fact]
    public void ApolloCrossesOnceAfter3000Ticks()
    {
        ArrayList apollo = List("apolloArray");
        MeteorIcon craft = (MeteorIcon)Get("apolloIcon");
        Set("timeCount", 2999);
        Tick(1);
        Assert.Empty(apollo);
        // Nothing appears at tick 3000; at 3001 the craft is listed at X 3, and it moves 3 per
        // tick.
        Tick(1);
        Assert.Single(apollo);
        Assert.Equal(new Point(3, 240), Where(craft));
        Tick(1);
        Assert.Equal(6, craft.X);
        Assert.Equal(Color.White.ToArgb(), Paint().GetPixel(10, 250).ToArgb());

        // One step from 637 reaches 640 and removes the craft; the next tick shows it is not sent
        // again.
        craft.X = 637;
        Tick(1);
        Assert.Empty(apollo);
        Tick(1);
        Assert.Empty(apollo);
    }

    [Fact]
    public void After6000TicksTheGameIsOver()
    {
        game.Show();
        GameTimer.Start();
        // Any count from 6000 ends the game on the next tick, and the final box reports the
        // destroy count.
        Set("timeCount", 6000);
        Set("destroy", 7);
        Answer("OK", () => Tick(1));
        Application.DoEvents();
        Assert.Equal("終了", caption);
        Assert.Contains("隕石を破壊した数： 7", message);
        Assert.False(timerWhileOpen);
        Assert.Equal(0, Get("destroy"));
        Assert.True(game.IsDisposed);
    }

    // Runs action, answering the message box that it opens with the button of that text.
    private void Answer(string button, Action action)
    {
        // A modal box runs its own message loop on this thread, so this timer still ticks while
        // action is blocked. It checks every 50 ms for any open form that is not the game.
        var answer = new Timer { Interval = 50 };
        answer.Tick += delegate
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is Meteor));
            if (box != null)
            {
                answer.Stop();
                caption = box.Text;
                // The box's text is read from its private msgbox_text field, since the box exposes
                // no property for it.
                message = (string)box.GetType().GetField("msgbox_text", All).GetValue(box);
                timerWhileOpen = GameTimer.Enabled;
                box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            }
        };
        answer.Start();
        action();
        // Stops polling when action opened no box, so the timer cannot fire in a later test.
        answer.Stop();
    }

    private Timer GameTimer => (Timer)Get("timer");
    private MeteorIcon Base => (MeteorIcon)Get("earthIcon");
    private ArrayList List(string name) => (ArrayList)Get(name);
    private MeteorIcon NewMeteor(int x, int y) => new MeteorIcon((Image)Get("meteorImage"), x, y);
    private static Point Where(object icon) => new Point(((MeteorIcon)icon).X, ((MeteorIcon)icon).Y);
    private object Get(string name) => typeof(Meteor).GetField(name, All).GetValue(game);
    private void Set(string name, object value) => typeof(Meteor).GetField(name, All).SetValue(game, value);
    private void Call(string name, params object[] args) => typeof(Meteor).GetMethod(name, All).Invoke(game, args);
    private void Key(string method, Keys key) => Call(method, new KeyEventArgs(key));

    private void Tick(int times)
    {
        for (int i = 0; i < times; ++i)
        {
            // A null sender is passed; each call is one game step.
            Call("timer_Tick", null, EventArgs.Empty);
        }
    }

    // Paints the form as a paint message would; returns the field that it drew.
    private Bitmap Paint()
    {
        // The screen bitmap is only a throwaway target for the event arguments. The game draws
        // into its own buffer field, which is returned and is not disposed here.
        using (Bitmap screen = new Bitmap(640, 480))
        using (Graphics g = Graphics.FromImage(screen))
        {
            Call("OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 640, 480)));
        }
        return (Bitmap)Get("buffer");
    }
}
