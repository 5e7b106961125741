/*
 * A Windows Forms meteor-shooting game runs on a 50 ms timer: timer_Tick advances the game state
 * and requests a repaint, and OnPaint draws everything into an off-screen 640x480 bitmap before
 * copying it to the form. MeteorIcon pairs an image with a position and is used for the base,
 * missiles, meteors and the Apollo craft. OnKeyDown and OnKeyUp only set static flags or settings,
 * which the next tick turns into base movement. Missile–meteor hits are detected while painting,
 * and base–meteor hits, the Apollo pass and game over are handled in the tick. The score, counters
 * and key flags are static fields shared by all these handlers.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections; //Queue型の変数用に宣言
/// <summary>
/// Holds an image and a position for one game object; Width, Height and Bounds read the image, so
/// it must be non-null before they are used.
/// </summary>
public class MeteorIcon //隕石のプロパティ
{
    //変数の定義
    private Image image;
    /// <summary>
    /// Point is a struct kept in a field, so the X and Y setters change this stored copy in place.
    /// </summary>
    private Point location;
    public Image Image
    {
        set{image = value;}
        get{return image;}
    }
    public int X
    {
        set{location.X = value;}
        get{return location.X;}
    }
    public int Y
    {
        set{location.Y = value;}
        get{return location.Y;}
    }
    public int Width{ get{return image.Width;} }
    public int Height{ get{return image.Height;} }
    public Rectangle Bounds
    {
        // The hit box is 12 pixels narrower than the image, trimmed on the right; a 32-pixel-wide
        // image gives a 20-pixel box starting at X.
        get{return new Rectangle(X, Y, Width-12, Height);}
    }
    /// <summary>
    /// Chains to the three-argument constructor, giving a null image at (0,0).
    /// </summary>
    public MeteorIcon():this(null){}
    public MeteorIcon(Image image):this(image, 0, 0){}
    
    //隕石の画像と位置を代入
    public MeteorIcon(Image image, int x, int y) 
    {
        this.image = image;
        location = new Point();
        location.X = x;
        location.Y = y;
    }
}

//実行画面作るところ
public class Meteor : Form
{
    private Timer timer;
    /// <summary>
    /// Every frame is composed here first; its 640x480 size also sets the spawn range, the edge
    /// checks and the base's wrap-around points.
    /// </summary>
    private Bitmap buffer;
    private MeteorIcon earthIcon; // 地球図の地球
    private MeteorIcon apolloIcon; // 地球図に入っているアポロ
    private ArrayList earthMissiles;  // ミサイルを発射後を保存する配列
    private ArrayList MeteorArray;  // 隕石を保存している配列
    private ArrayList apolloArray; //アポロを保留している配列
    private Random random; //rand（）関数を使用する
    
    private Image earthImage; // earth画像
    private Image earthMissileImage; // 地球軌道ミサイル
    private Image earthMissileImage1; // ミサイル発射後の画像
    private Image meteorImage; // 隕石画像
    private Image meteorBomb; // 隕石爆発画像
    private Image apolloImage; // アポロの画像
    
    // 隕石を破壊した数
    private static int destroy = 0;
    /// <summary>
    /// Cleared when Apollo leaves the right edge, and nothing sets it back, so the flight happens
    /// at most once while the program runs.
    /// </summary>
    private static bool apolloFlag = true; // アポロ発射フラッグ
    /// <summary>
    /// Pixels added to each meteor's Y per tick; F2 sets 6 and F3 sets 4.
    /// </summary>
    private static int meteorSpeed = 4; // 隕石の速さ
    /// <summary>
    /// Cap on missiles in flight that Fire checks; F4 raises it to 8, and a restart does not lower
    /// it.
    /// </summary>
    private static int missilesNum = 4; // 発射できるミサイル数   
    /// <summary>
    /// A press sets the matching setDown flag and a release sets the matching resetUp flag; each
    /// tick moves the base first and then clears both, so even a quick tap moves it at least once.
    /// </summary>
    private static int setDownLeft = 0; // 左矢印キーのフラグ  
    private static int setDownRight = 0; // 右矢印キーのフラグ
    private static int resetUpLeft = 0; // 左矢印キーのフラグ  
    private static int resetUpRight = 0; // 右矢印のキーフラグ
    
    // ゲーム終了しまで待つとき
    private static int timeCount = 0;
    /// <summary>
    /// Elapsed time text built when a meteor hits the base, such as "1分15秒".
    /// </summary>
    private string strMmSs;
    //隕石数
    private static int meteorNumber = 0;
        
    //各メソッドの定義
    
    //// 保存されたイメージを作る
    Image cosmosImage 
    = Image.FromFile("cosmos.gif"); 

    

    /// <summary>
    /// Paints the background, base, score, missiles, meteors and Apollo into buffer in that order.
    /// It also removes meteors and missiles that collide, so hits are only scored when a paint
    /// happens.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = Graphics.FromImage(buffer);
        g.DrawImage(cosmosImage,0,0);
        // send  EarthIcon
        g.DrawImage(earthIcon.Image, earthIcon.X, earthIcon.Y);
                            
        // SCORE
        Font font = new Font("Arial", 12);
        SolidBrush brush = new SolidBrush(Color.Red);
        float x = 630;  // x座標
        float y = 10;  // y座標
        // Custom numeric format that pads to three digits, e.g. 7 becomes "SCORE  007".
        string destroyScore = destroy.ToString("SCORE  000");
        StringFormat drawFormat = new StringFormat();
        // Lays the text out right to left from x=630, keeping the counters near the right edge of
        // the 640-pixel buffer.
        drawFormat.FormatFlags = StringFormatFlags.DirectionRightToLeft;
        g.DrawString(destroyScore, font, brush,x,y,drawFormat);
        string strMeteorNumber = meteorNumber.ToString("METEOR 000");
	g.DrawString(strMeteorNumber, font, brush,x,y+20,drawFormat);
        
        // send  EarthMissileImage
        for (int i = 0; i < earthMissiles.Count; ++i)
        {
            MeteorIcon icon = (MeteorIcon)earthMissiles[i];
            // Missiles above Y=420 use earthMissileImage; above Y=240 it is squeezed to 32 wide
            // and Y/8 tall, so at Y=160 it is 32x20 and shrinks as it climbs.
            if (icon.Y < 420)  //　地球とミサイル
            {                
                if (icon.Y < 240)  //　規定により、画像サイズを変更する
	        {
                    g.DrawImage(earthMissileImage, icon.X, icon.Y,32,icon.Y/8);
                }
                else
                {
                    g.DrawImage(earthMissileImage, icon.X, icon.Y);
                }
            }
            else　//　ミサイルは地球を去った
            {
                g.DrawImage(icon.Image, icon.X, icon.Y);
            }
        }
               
        // draw the MeteorArray      
        for (int i = 0; i < MeteorArray.Count; ++i)
        {
            MeteorIcon icon = (MeteorIcon)MeteorArray[i];
	    // Meteors are drawn Y/10 pixels square, so one spawned at Y=0 is invisible and reaches
	    // 20x20 at Y=200. The hit test below uses Bounds, not this drawn size.
	    g.DrawImage(icon.Image, icon.X, icon.Y,icon.Y/10,icon.Y/10);              

            // 衝突検出
            // 各ミサイル数の場合
            for (int j = 0; j < earthMissiles.Count; ++j)
            {
                MeteorIcon earthMissile =
                    (MeteorIcon)earthMissiles[j];
                // 地球図の隕石とミサイルの衝突
                if (icon.Bounds.IntersectsWith(
                    earthMissile.Bounds))
                {
			// On a hit the explosion is drawn, the score rises and both objects are removed; break
			// stops testing this meteor against further missiles.
			g.DrawImage(meteorBomb, icon.X, icon.Y);
                    destroy++; // 破壊数を加算
                    // 衝突判定がYesの場合ミサイルＯｆｆ
                    earthMissiles.RemoveAt(j);
                    // 衝突判定がYesの場合隕石ＯＦＦ
                    MeteorArray.RemoveAt(i);
                    break;
                }
            }      
        }
        
        // send apolloIcon to the earthGraphics
        for (int i = 0; i < apolloArray.Count; ++i)
        {
            // apolloImage
            g.DrawImage(apolloImage, apolloIcon.X, apolloIcon.Y);
        }    
        // The finished frame reaches the screen in one copy.
        e.Graphics.DrawImage(buffer, 0, 0);
    }
    
    //keyDownで実行される
    protected override void OnKeyDown(KeyEventArgs e)
    {
        //親クラスで実行される
           base.OnKeyDown(e);
           // 左矢印キーの動作
            if (e.KeyCode == Keys.Left)
            {
                // Only records the press; the base moves in timer_Tick.
                setDownLeft = 1;
            }
            else if (e.KeyCode == Keys.Right)
            {
                setDownRight = 1;
            }
            else if (e.KeyCode == Keys.Space)
            {
                Fire();
            }
            // マニュアル（F１）
            else if (e.KeyCode == Keys.F1)
            {
                // The timer is stopped while the modal manual is open so the game does not
                // advance, then restarted.
                timer.Stop();
                MessageBox.Show("「操作方法」\n" + "←キー：宇宙基地を左方向に移動。\n"
	    			+ "→キー：宇宙基地を右方向に移動。\n" +
				"注意：キーは押して上げた時に宇宙基地が移動します。\n" + "ｽﾍﾟｰｽキー：ミサイルが発射される。\n"
				+ "ミサイルは最大４基(ﾃﾞｨﾌｫﾙﾄ)まで発射できます。\n" +
				"F2キー：隕石のｽﾋﾟｰﾄﾞをﾁｮｯﾄ速くする。\n" + 
				"F3キー：隕石のｽﾋﾟｰﾄﾞを元に戻す。\n" + 
				"F4キー：ミサイルは最大8基まで発射できます。", "マニュアル");
				timer.Start();
            }
            // speed
            else if (e.KeyCode == Keys.F2)
            {
                meteorSpeed = 6;
            }
            else if (e.KeyCode == Keys.F3)
            {
                meteorSpeed = 4;
            }
            else if (e.KeyCode == Keys.F4)
            {
                missilesNum = 8;
            }
           
        // Requests a repaint so the change shows before the next tick.
        this.Invalidate();
    }
    
    //keyUp イベントが実行される
    protected override void OnKeyUp(KeyEventArgs e)
    {
        //親クラスで実行される
        base.OnKeyDown(e);
        // Key off   
        if (e.KeyCode == Keys.Left)
        {
            // Marks the release; the next tick clears setDownLeft after one last move.
            resetUpLeft = 1;
        }
        else if (e.KeyCode == Keys.Right)
        {
            resetUpRight = 1;
        }
    }
    
    // time
    private void timer_Tick(object sender, EventArgs e)
    { 
        // Each tick is 50 ms, so timeCount × 0.05 is elapsed seconds; 3000 ticks (150 s) starts
        // Apollo and 6000 ticks (300 s) ends the game.
        timeCount++;

        // make the MeteorArray
        if (MeteorArray.Count < 10)
        {
	    // One meteor is added per tick while fewer than 10 exist, at a random X from 0 up to the
	    // buffer width minus the image width. meteorNumber counts all meteors spawned.
	    MeteorIcon icon = new MeteorIcon(meteorImage,
                 random.Next(buffer.Width - meteorImage.Width), 0);
            MeteorArray.Add(icon);

            // METEOR COUNT UP
            meteorNumber++;
        }

        // move the earthMissiles
        for (int i = 0; i < earthMissiles.Count; ++i)
        {
            MeteorIcon icon = (MeteorIcon)earthMissiles[i];
            // Missiles climb 5 pixels per tick and are dropped once their bottom edge passes above
            // the top.
            icon.Y -= 5; // ミサイルの速さ
            // 上端を越えたら、ミサイルを削除
            if (icon.Y + icon.Height < 0)
            {
                earthMissiles.RemoveAt(i);
            }
        }

        // 移動隕石
        for (int i = 0; i < MeteorArray.Count; ++i)
        {
            MeteorIcon icon = (MeteorIcon)MeteorArray[i];
            icon.Y += meteorSpeed;  // メテオスピード変数を適用
            // Drift direction follows list position, even indices right and odd left, so a meteor
            // can change direction after an earlier entry is removed.
            if ((i % 2) == 0)
            {
                icon.X += 2;  // 右へ移動
            }
            else{
                icon.X -= 2;  // 左へ移動
            }
            
            
            // 領域外の場合、自分自身を破棄
            if (icon.X < 0) // 左側に出た場合
            {
                MeteorArray.RemoveAt(i);
            }
            else if ((icon.X + icon.Width) > buffer.Width)　//　右側へ出た場合
            {
                MeteorArray.RemoveAt(i);
            }
            else if (icon.Y > buffer.Height)  // 下に出た場合
            {
                MeteorArray.RemoveAt(i);
            }
        }
        
        // 地球・隕石衝突場合
        for (int i = 0; i < MeteorArray.Count; ++i)
        {
            MeteorIcon icon =
                (MeteorIcon)MeteorArray[i];
            
        if (icon.Bounds.IntersectsWith(
                    earthIcon.Bounds))
            {
                // タイマー停止
                timer.Stop();
                // 経過時間を表示する
		double second = 0.05 * timeCount;
		if(second >= 60)
		{
                    int Minute = (int)second / 60;
		    int Seconds = (int)second % 60;
		    strMmSs = Minute + "分" + Seconds + "秒";
                }
                else{
                    strMmSs = (int)second + "秒";
                }
                DialogResult dialogResult 
              = MessageBox.Show("宇宙基地が隕石と衝突しました。\n経過時間： "
               + strMmSs + "\nゲームを続けますか？", "応答",MessageBoxButtons.YesNo);
                // Yes resets the score, counters, lists and key flags and resumes; meteorSpeed,
                // missilesNum and apolloFlag are kept. break leaves the loop because the list was
                // replaced.
                if (dialogResult == DialogResult.Yes)
                {
                    // Clear arrays 
                    for (int p = 0; p < MeteorArray.Count; ++p)
                    {
                        MeteorArray.RemoveAt(p);
                    }
                    for (int s = 0; s < earthMissiles.Count; ++s)
                    {
                        earthMissiles.RemoveAt(s);
                    }
                    
                    // 変数リセット
                    timeCount = 0;  // ゲーム時間
                    destroy = 0; // 隕石をぶっ込んだ数
                    MeteorArray = new ArrayList();  // 隕石を保存している配を初期化する
                    earthMissiles = new ArrayList();     // ミサイルを初期化する
                    setDownLeft  = 0; // 左矢印キーのクリア
                    setDownRight = 0; // 右矢印キーのクリア
                    resetUpLeft = 0;  // 左矢印キーのクリア
                    resetUpRight = 0; // 右矢印キーのクリア
                    meteorNumber = 0; // 　隕石数
                    
                    
                    // ゲーム再起動
                    timer.Start();
                    break;
                }
                else
                {
                    // No closes the application.
                    Application.Exit();
                    break;
                }
            }
        }
           
        // アポロミッションの起動
        if ((timeCount > 3000) && apolloFlag)
        {
            if(apolloArray.Count == 0)
            {
                // The list's count marks a flight in progress; the position that moves and is
                // drawn is apolloIcon, reset here to (0,240).
                MeteorIcon icon = new MeteorIcon(apolloImage, 0, 240);
                apolloIcon.X = 0;
                apolloIcon.Y = 240;
                apolloArray.Add(icon);
            }
            // apollo
            for (int i = 0; i < apolloArray.Count; ++i)
            {
		// At 3 pixels per tick, crossing the 640-pixel buffer takes 214 ticks, about 10.7 s.
		apolloIcon.X += 3;    // speed

                if (apolloIcon.X >= buffer.Width)
                {
                    apolloArray.RemoveAt(i);
                     apolloFlag = false;
                }
            }
        }
        
        // ゲームオーバー
        if(timeCount > 6000)
        {
            // Stops the timer first so no further ticks run while the final score box is open.
            timer.Stop();
            MessageBox.Show("ゲームオーバーです。\n隕石を破壊した数： " + destroy + "\nゲームを終了します。", "終了");
            destroy = 0;
            Application.Exit();
        }
        
        // coordinate　変更にかかわる左へ移動
        if (setDownLeft == 1)
        {
            // At 10 pixels per tick, passing the left edge wraps the base to X = buffer width, and
            // passing that width wraps it to 0.
            earthIcon.X -= 10; // どのくらい移動するかを調整する。
            if (earthIcon.X < 0) 
            {
                    earthIcon.X = buffer.Width;
            } 
        }
        // reset the UP_LEFT ARROW KEY
        if (resetUpLeft == 1)
        {
            setDownLeft = 0;
            resetUpLeft = 0;
        }

        // coordinate change right
        if (setDownRight == 1)
        {
            earthIcon.X += 10; // どのくらい移動するかを調整する。
            if (earthIcon.X > buffer.Width) 
            {
                earthIcon.X = 0;
            } 
        }
        // reset the UP_RIGHT ARROW KEY
        if (resetUpRight == 1)
        {
            setDownRight = 0;
            resetUpRight = 0;
        }
  
        this.Invalidate();
    }

    /// <summary>
    /// Returns false without firing when the cap is reached. The missile is centred over the base
    /// and starts 20 pixels lower than the base's top minus the missile height.
    /// </summary>
    public bool Fire()
    {
        // 発射できるミサイル数を超えたら発射しない
        if (earthMissiles.Count >= missilesNum)
        {
            return false;
        }

        // which position will fire from
        int x = earthIcon.X + earthIcon.Width/2 - earthMissileImage.Width/2;
        // For example, a 32-pixel base at X=304 with a 32-pixel missile gives x=304.
        int y = earthIcon.Y - earthMissileImage.Height;
        
        // create  "Missile" object
        MeteorIcon icon = new MeteorIcon(earthMissileImage1, x, y+20);
       
        // and save it to the array list
        earthMissiles.Add(icon);

        return true;
    }
    
    

    /// <summary>
    /// The styles make all painting go through OnPaint with double buffering. The timer starts
    /// before the images load, but its first tick can only run once Application.Run pumps messages,
    /// by which time loading is complete.
    /// </summary>
    public Meteor()
    {
       //this→Form Buffer…Double Buffer SetStyle…装飾　
        this.SetStyle(ControlStyles.DoubleBuffer |
            ControlStyles.UserPaint |
            ControlStyles.AllPaintingInWmPaint, true);

        // Matches the 640x480 client size that Main sets.
        buffer = new Bitmap(640, 480);

       

        random = new Random();
        //ArryListでオブジェクトを保存している
        earthMissiles = new ArrayList();
        MeteorArray = new ArrayList();
        apolloArray = new ArrayList();
        timer = new Timer();
        timer.Interval = 50;
        timer.Tick += 
            new EventHandler(timer_Tick);
        timer.Start();
        // load the earthImage images
        earthImage = Image.FromFile("baseMissile.ico");
        earthMissileImage = Image.FromFile("earthMissile.ico");
        earthMissileImage1 = Image.FromFile("earthMissile1.ico");
        meteorImage = Image.FromFile("Meteor1.ico");
        meteorBomb = Image.FromFile("meteorBomb.ico");
        apolloImage = Image.FromFile("apollo.ico");
        
        // setup the earthIcon
        earthIcon = new MeteorIcon(earthImage, buffer.Width/2 - earthImage.Width/2,buffer.Height-earthImage.Height);
        // setup the apolloIcon
        apolloIcon = new MeteorIcon(apolloImage, 0,240);
    }
    //クラスInittalizeComponet
    private void InitializeComponent()
    {
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
        this.ClientSize = new System.Drawing.Size(440, 469);
        this.Name = "Meteor";
    }

    //Main メソッド
    static void Main()
    {
        // The form is fixed at 640x480 to match the buffer, with the maximize box turned off.
        Form frm = new Meteor();
        frm.MaximizeBox = false;
        frm.ClientSize = new Size(640,480);
       frm.StartPosition = FormStartPosition.CenterScreen;
       frm.Icon = new Icon("meteorOu.ico");
       frm.Text = "ミーティャ王 Ver1.2";
        Application.Run(frm);
    }

}
