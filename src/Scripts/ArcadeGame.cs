/*
 * Runs a small vector-style arcade game whose picture is a list of line segments rebuilt every
 * frame. Update picks the work by gameState, the per-state methods add lines through AddEdge, and
 * LateUpdate turns that list into a triangle mesh plus particles. During play, twisted rings of
 * eight points scroll in depth as blocks, the player marker circles the playfield, and spinning
 * killers end the run on contact. Scores and initials are kept per dimension in two five-entry
 * tables, which the IPersistent methods save and load along with the on/off state. InitPersistent
 * has to run before Update, because it fills the emitter list and creates the player transform
 * that drawing and collision use.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ArcadeGame : MonoBehaviour, IPersistent
{
    public Color wallColor;
    public Color playerColor;
    public Color killerColor;
    public Color scoreColor;
    /// <summary>
    /// Parent of the emitter transforms. Its children, in order, become laserEmitters, and every
    /// drawn edge is projected toward the nearest of them.
    /// </summary>
    public Transform laserPoints;

    /// <summary>
    /// Filled once by InitPersistent. FindClosestEmitter reads index 0 without a check, so
    /// laserPoints needs at least one child.
    /// </summary>
    private Transform[] laserEmitters;

    //A line to draw.
    class LaserEdge
    {
        public Vector3 startPoint;
        public Vector3 endPoint;
        public Color color;

        public LaserEdge(Vector3 start, Vector3 end, Color col)
        {
            startPoint = start;
            endPoint = end;
            color = col;
        }
    }

    //All points in the game that rotate around.
    const int pointAmount = 8;
    //Angle between two points.
    float angle = 45;
    //Radius of the playfield.
    float radius = 0.45f;
    //Depth for los blocks
    const float blockLenght = 0.5f;

    /// <summary>
    /// One table entry. SetHighScore keeps each table in descending score order by inserting and
    /// shifting, not by sorting.
    /// </summary>
    [System.Serializable]
    public class HighScore
    {
        public int score;
        public string initials;
    }

    /// <summary>
    /// Counts the blocks spawned since the last killer. It is compared with killerDensity only
    /// while the density is positive.
    /// </summary>
    int blocksSinceLastKiller;
    const int startKillerDensity = 3;
    /// <summary>
    /// Above zero, this means one killer every killerDensity blocks. At zero or below,
    /// GetCurrentBlockPattern puts one to three killers on every block instead.
    /// </summary>
    int killerDensity = startKillerDensity;

    /// <summary>
    /// Spin of the killer stars in degrees. CreatePlayfieldBlock advances it on each call, so it
    /// moves once per drawn block per frame.
    /// </summary>
    float killerAngle;
    /// <summary>
    /// Rotation in degrees given to the next spawned block. It grows by twistAmountToAdd per spawn,
    /// so the rings of consecutive blocks line up.
    /// </summary>
    float twistAmount;

    //1/36th of the circle, just happens to be 10.
    const float twistAmountToAdd = 10;

    //Predetermined list of block patterns.
    [System.Serializable]
    public class BlockPattern
    {
        /// <summary>
        /// twistAmount is this ring's rotation in degrees. usedBlocks[i] draws the ring side ending
        /// at point i, and index 0 closes the side from point 7. killerAt marks the points that
        /// carry a killer; it is filled per block at runtime, which is why it is hidden in the
        /// inspector.
        /// </summary>
        public float twistAmount;
        public bool[] usedBlocks = new bool[pointAmount];
        [HideInInspector]
        public bool[] killerAt = new bool[pointAmount];

        public BlockPattern(float newTwistAmount)
        {
            twistAmount = newTwistAmount;
            EraseBoth();
        }

        public void EraseBoth()
        {
            for (int i = 0; i < pointAmount; i++)
            {
                usedBlocks[i] = false;
                killerAt[i] = false;
            }
        }

        public void EraseBlocks()
        {
            for (int i = 0; i < pointAmount; i++)
            {
                usedBlocks[i] = false;
            }
        }

        /// <summary>
        /// UpdateBlocks calls this once a block's start reaches playDistance, so killers stop
        /// drawing and colliding past that depth while the walls stay.
        /// </summary>
        public void EraseKillers()
        {
            for (int i = 0; i < pointAmount; i++)
            {
                killerAt[i] = false;
            }
        }
    }

    /// <summary>
    /// Templates picked at random. Spawned blocks share a template's usedBlocks array, so changing
    /// that array at runtime changes every block built from it.
    /// </summary>
    public BlockPattern[] blockPatterns;

    int currentBlockPattern = 0;
    int currentBlockPatternSpawnCount = 0;
    /// <summary>
    /// The first template serves maxBlockPatternSpawnCount + 1 blocks (4 with the start value of
    /// 3). Later runs last 11 to 20 blocks, because Random.Range with ints excludes its upper
    /// bound.
    /// </summary>
    int maxBlockPatternSpawnCount = 3;

    //All this stuff is just for the arcade game "gameplay".
    class Block
    {
        public BlockPattern blockPattern;

        //Start pos is the blocks position when entering the playfield area.
        public float start;
        //End point is the blocks position when leaving the playfield area.
        public float end;

        /// <summary>
        /// Set when this block's start first reaches blockLenght. At that moment it triggers the
        /// next block, and its end begins to move.
        /// </summary>
        public bool createdBlockFrom;

        public Block(BlockPattern bp)
        {
            blockPattern = bp;
            start = 0;
            end = 0;
        }
	}

    const float startScrollSpeed = 0.5f;
    const float scrollSpeedUpRate = 0.04f;
    /// <summary>
    /// Speed is in depth units per second. It climbs from 0.5 at 0.04 per second, so it hits the
    /// 2.5 cap after 50 seconds of play.
    /// </summary>
    const float maxScrollSpeed = 2.5f;
    float scrollSpeed = startScrollSpeed;
    float scrollTime = 0;
    List<Block> blocks = new List<Block>();

    /// <summary>
    /// Degrees per second, so one full turn around playerOrigin takes 2.4 seconds.
    /// </summary>
    float playerRotateSpeed = 150;
    public bool isPlayerRotatingCW = true;

    public Transform playerOrigin;
    /// <summary>
    /// Created in InitPersistent and never rendered as an object. Its localPosition is used for
    /// drawing the marker and for the killer distance test.
    /// </summary>
    Transform player;
    bool playerIsAlive = false;

    /// <summary>
    /// Depth where blocks stop. start is clamped here, and a block is removed and scored once its
    /// end reaches it.
    /// </summary>
    float playDistance = 2.9f;

    int score;
    const float scoreSize = 0.28f;
    const float gameOverSize = 0.1f;

    const float titleSize = 0.15f;

    /// <summary>
    /// Seconds the game over screen stays before moving on to name input or the title.
    /// </summary>
    float gameOverTime = 4;
    float gameOverTimer = 0;

    /// <summary>
    /// Used both as the length of the killer spokes and as the hit distance in CheckForPlayerDeath.
    /// </summary>
    float killerRadius = 0.15f;
    float killerSpinSpeed = 10;

    //Name input, cycling through the alphabet.
    int currentInputDigit = 0;
    /// <summary>
    /// Seven scrolling characters shown during name input. UpdateGameOver creates them, so the
    /// entries are null until a first high score.
    /// </summary>
    InputDigit[] inputDigits = new InputDigit[inputDigitAmount];
    const int inputDigitAmount = 7;
    /// <summary>
    /// 37 characters. currentInputDigit indexes into it and wraps to 0 past the end.
    /// </summary>
    public static char[] alphabet = "abcdefghijklmnopqrstuvwxyz0123456789_".ToCharArray();
    /// <summary>
    /// Digit which represents which character we're drawing at the character positions.
    /// </summary>
    public class InputDigit
    {
        /// <summary>
        /// Progress from 0 to 1 along startPos to endPos. At 0.2 per second, one pass takes 5
        /// seconds.
        /// </summary>
        public float moved;
        float moveSpeed = 0.2f;

        public char character;
        /// <summary>
        /// Raised when moved wraps. UpdateNameInput answers it by handing this digit the next
        /// alphabet character.
        /// </summary>
        public bool wantsNewCharacter;
        Vector3 startPos;
        Vector3 endPos;

        public InputDigit(char newCharacter, Vector3 newStartPos, Vector3 newEndPos, float newMoved)
        {
            character = newCharacter;
            startPos = newStartPos;
            endPos = newEndPos;
            moved = newMoved;
        }

        public void SetNewCharcater(char newCharacter)
        {
            wantsNewCharacter = false;
            character = newCharacter;
        }

        /// <summary>
        /// Advances and returns the position. On reaching 1, the digit jumps straight back to
        /// startPos and raises wantsNewCharacter, so it re-enters carrying a new letter.
        /// </summary>
        public Vector3 Move()
        {
            moved += moveSpeed * Time.deltaTime;

            if (moved >= 1)
            {
                moved = 0;
                wantsNewCharacter = true;
            }

            return Vector3.Lerp(startPos, endPos, moved);
        }
    }

    /// <summary>
    /// Index into the current dimension's table shown on the title screen. It counts down from the
    /// last entry and wraps.
    /// </summary>
    int currentHighScoreShown;
    float highScoreMoved = 0;
    float highScoreSpeed = 1.8f;

    //Each score and initial has its own value, because each dimension can have it's own score screen.
    public HighScore[] scoresDark = new HighScore[5];
    /// <summary>
    /// Save and load index this array together with scoresDark, so both must hold at least
    /// scoresDark.Length entries.
    /// </summary>
    public HighScore[] scoresLight = new HighScore[5];

    /// <summary>
    /// Which state the game is in, used to decide if we're making a player, or a blocks etc.
    /// </summary>
    public enum ArcadeGameState
    {
        title,
        game,
        gameOver,
        nameInput,
        booting,
        off
    }
    /// <summary>
    /// Starts off. Load replaces it with off or title only, so a saved state never resumes mid-run
    /// or mid-boot.
    /// </summary>
    public ArcadeGameState gameState = ArcadeGameState.off;

    //The in game music.
    Sound.SoundRef music;

    #region Persistent
    string saveId;
    public string GetUniqueID()
    {
        return saveId;
    }

    /// <summary>
    /// Writes one score and one initials value per row and dimension, under keys ending in the row
    /// index (scoresdarkscore0 to scoresdarkscore4, and so on), plus a flag for whether the machine
    /// is off.
    /// </summary>
    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        for (int i = 0; i < scoresDark.Length; i++)
        {
            SaveManager.SavePersistentInt(scoresDark[i].score, "scoresdarkscore" + i, ref data);
            SaveManager.SavePersistentInt(scoresLight[i].score, "scoreslightscore" + i, ref data);

            SaveManager.SavePersistentString("scoresdarkinitials" + i, scoresDark[i].initials, ref data);
            SaveManager.SavePersistentString("scoreslightinitials" + i, scoresLight[i].initials, ref data);

        }

        SaveManager.SavePersistentBool(gameState == ArcadeGameState.off, "isOff", ref data);

        return data;
    }

    /// <summary>
    /// Reads the same keys back into the existing HighScore objects, so the entries must already
    /// exist. Every state other than off comes back as title.
    /// </summary>
    public void Load(Dictionary<string, string> data)
    {
        for (int i = 0; i < scoresDark.Length; i++)
        {
            scoresDark[i].score = SaveManager.LoadPersistentInt("scoresdarkscore" + i, ref data);
            scoresLight[i].score = SaveManager.LoadPersistentInt("scoreslightscore" + i, ref data);

            scoresDark[i].initials = SaveManager.LoadPersistentString("scoresdarkinitials" + i, ref data);
            scoresLight[i].initials = SaveManager.LoadPersistentString("scoreslightinitials" + i, ref data);
        }


        if (SaveManager.LoadPersistentBool("isOff", ref data))
        {
            gameState = ArcadeGameState.off;
        }
        else
        {
            gameState = ArcadeGameState.title;
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    /// <summary>
    /// Registers for saving under the GameObject's name, checks inspector links, caches emitters
    /// and creates the player marker. A missing laserPoints disables the component and stops here.
    /// </summary>
    public void InitPersistent()
    {
        saveId = transform.name;

        Singleton<SaveManager>.instance.AddPersistentObject(this);

        if (laserPoints == null)
        {
            Debug.LogError("No emitters for arcade game.");
            this.enabled = false;
            return;
        }

        // A missing pattern list disables the component, but setup carries on below, so the
        // emitters and the player marker are still created.
        if(blockPatterns == null || blockPatterns.Length <= 0)
        {
            Debug.LogError("No block patterns for arcade game.");
            this.enabled = false;
        }

        laserEmitters = new Transform[laserPoints.childCount];
        for (int i = 0; i < laserEmitters.Length; i++)
        {
            laserEmitters[i] = laserPoints.GetChild(i);
        }


        // The title carousel starts at the lowest-ranked entry of the current dimension. This
        // needs the DimensionManager instance to exist already.
        currentHighScoreShown = GetHighScores().Length - 1;

        //This object is only used internally to keep track of the player.
        player = new GameObject("ArcadePlayer").transform;
        player.parent = transform;
        // Placed at the playfield radius (0.45) along the machine's up axis from playerOrigin.
        // RotateAround later keeps it at that distance.
        player.position = playerOrigin.position + transform.up * radius;
    }

    void OnDestroy()
    {
        SaveManager.RemovePersistentObject(this);
    }
    #endregion

    #region Interaction
    /// <summary>
    /// Only title and name input react: the title starts a run, and name input takes the
    /// highlighted letter. Every other state just plays the click.
    /// </summary>
    public void StartInteract()
    {
        Sound.PlaySound("computer_screen_text", gameObject, 0.3f);

        switch (gameState)
        {
            case ArcadeGameState.title:
                StartGame();
                break;
            case ArcadeGameState.nameInput:
                PressLetter();
                break;
        }
    }

    /// <summary>
    /// Appends the character of any digit that matches the highlighted alphabet entry. If no digit
    /// matches, nothing is added.
    /// </summary>
    void PressLetter()
    {
        for (int i = 0; i < inputDigits.Length; i++)
        {
            if (inputDigits[i].character == alphabet[GetActiveInputDigit()])
            {
                inputtedInitials += inputDigits[i].character;
            }
        }
    }

    string inputtedInitials;

    /// <summary>
    /// Returns the digit we're currently focusing/going through.
    /// </summary>
    /// <returns></returns>
    int GetActiveInputDigit()
    {
        // The highlighted letter trails the newest handed-out letter by three (seven halved and
        // floored), which is the middle of the visible row. For example, currentInputDigit 6 gives
        // 3, and 1 gives -2, which wraps to 35.
        int keepCurrentInputDigit = currentInputDigit - Mathf.FloorToInt(inputDigitAmount * 0.5f);
        if (keepCurrentInputDigit < 0)
        {
            keepCurrentInputDigit = alphabet.Length + keepCurrentInputDigit;
        }

        return keepCurrentInputDigit;
    }

    void UpdateNameInput()
    {
        // Runs until three characters are taken. Then it stores the entry in the current
        // dimension's table and returns to the title.
        if (inputtedInitials.Length < 3)
        {
            for (int i = 0; i < inputDigitAmount; i++)
            {
                if (inputDigits[i].character == alphabet[GetActiveInputDigit()])
                {
                    DrawString(inputDigits[i].character.ToString(), inputDigits[i].Move(), titleSize, playerColor);
                }
                else
                {
                    DrawString(inputDigits[i].character.ToString(), inputDigits[i].Move(), gameOverSize, wallColor);
                }

                // When a digit wraps back to the start, the shared counter steps on and that digit
                // takes the newest letter, so the row reads as a moving belt through the alphabet.
                if (inputDigits[i].wantsNewCharacter)
                {
                    currentInputDigit++;

                    if (currentInputDigit >= alphabet.Length)
                    {
                        currentInputDigit = 0;
                    }

                    inputDigits[i].SetNewCharcater(alphabet[currentInputDigit]);
                }
            }

            DrawString(inputtedInitials, Vector3.forward * playDistance * 0.9f - Vector3.up * 0.3f, gameOverSize, killerColor);
        }
        else
        {
            SetHighScore(score, inputtedInitials);

            gameState = ArcadeGameState.title;
        }
    }

    void UpdateGameOver()
    {
        DrawString(" game over", Vector3.forward * playDistance * 0.9f + Vector3.up * 0.25f, gameOverSize, killerColor);

        if (IsHighScore(score))
        {
            DrawString(" new high score", Vector3.forward * playDistance * 0.85f + Vector3.up * 0.05f, gameOverSize * 0.6f, playerColor);
        }
        else
        {
            DrawString(" your score", Vector3.forward * playDistance * 0.85f + Vector3.up * 0.05f, gameOverSize * 0.6f, playerColor);
        }

        DrawString(" " + score.ToString(), Vector3.forward * playDistance * 0.85f - Vector3.up * 0.3f, scoreSize, scoreColor);

        // gameOverTimer was set in CheckForPlayerDeath to the time of death plus gameOverTime.
        if (Time.time > gameOverTimer)
        {
            if (IsHighScore(score))
            {
                //High score input.
                Vector3 inputStart = Vector3.forward * playDistance * 0.85f + Vector3.up * gameOverSize - Vector3.right * 0.6f;
                Vector3 inputEnd = Vector3.forward * playDistance * 0.85f + Vector3.up * gameOverSize + Vector3.right * 0.5f;

                for (int i = 0; i < inputDigitAmount; i++)
                {
                    // Digits start staggered at moved 1, 6/7, 5/7 down to 1/7, evenly spread along
                    // the path. Digit 0 wraps on its first Move and picks up the next letter at
                    // once.
                    inputDigits[i] = new InputDigit(alphabet[i], inputStart, inputEnd, 1 - (1f / inputDigitAmount) * i);
                }

                // Set to the index of the last letter already placed (6), so the next wrap
                // continues with alphabet[7].
                currentInputDigit = inputDigitAmount - 1;
                inputtedInitials = string.Empty;
                gameState = ArcadeGameState.nameInput;
            }
            else
            {
                gameState = ArcadeGameState.title;
            }
        }
    }

    void UpdateTitle()
    {
        DrawString(" riesa", Vector3.forward * playDistance * 0.9f + Vector3.up * 0.3f, titleSize, playerColor);

        Vector3 highScoreStart = Vector3.zero;
        Vector3 highScoreEnd = Vector3.forward * playDistance * 0.9f - Vector3.up * gameOverSize;

        highScoreMoved += highScoreSpeed * Time.deltaTime;

        // highScoreMoved runs from 0 to 2 at 1.8 per second. The entry slides in over about 0.56 s
        // (the Lerp is clamped at 1) and holds until about 1.11 s. Then the next higher-ranked
        // entry is shown, wrapping from index 0 back to the last.
        if (highScoreMoved > 2 )
        {
            highScoreMoved = 0;
            currentHighScoreShown--;

            if (currentHighScoreShown < 0)
            {
                currentHighScoreShown = GetHighScores().Length - 1;
            }
        }

        Vector3 pos = Vector3.Lerp(highScoreStart, highScoreEnd, Mathf.Clamp01(highScoreMoved));

        DrawString(" " + GetHighScores()[currentHighScoreShown].initials + " " + GetHighScores()[currentHighScoreShown].score, pos, titleSize, killerColor);
    }

    #region High score
    bool IsGameOn()
    {
       return playerIsAlive;
    }

    /// <summary>
    /// Resets score, density, speed and blocks for a new run; twistAmount and the pattern counters
    /// carry over from earlier runs. Music is created on the first start and replayed afterwards,
    /// and Update stops it whenever the state leaves game.
    /// </summary>
    void StartGame()
    {
        score = 0;
        killerDensity = startKillerDensity;

        blocks.Clear();
        blocks.Add(new Block(GetCurrentBlockPattern()));

        scrollSpeed = startScrollSpeed;
        playerIsAlive = true;
        gameState = ArcadeGameState.game;

        Sound.PlaySound("arcade_game_start", gameObject, 1);

        if (music == null)
        {
            music = Sound.PlaySound("arcade_background", gameObject, 1);
        }
        else
        {
            music.Play();
        }
    }


    /// <summary>
    /// Each dimension has its own table, so the same score can be a high score in one and not in
    /// the other.
    /// </summary>
    HighScore[] GetHighScores()
    {
        if(Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.LIGHT)
        {
            return scoresLight;
        }
        return scoresDark;
    }

    void SetHighScores(HighScore[] newScores)
    {
        if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.LIGHT)
        {
            scoresLight = newScores;
            return;
        }
        scoresDark = newScores;
    }

    /// <summary>
    /// True when the score beats at least one stored entry. A score equal to every entry does not
    /// count.
    /// </summary>
    bool IsHighScore(int newScore)
    {
        HighScore[] scores = GetHighScores();

        for (int i = 0; i < scores.Length; i++)
        {
            if (newScore > scores[i].score)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Inserts at the first entry with a lower score and pushes the rest down, dropping the last.
    /// For example, [50,40,30,20,10] with 35 finds index 2, shifts to [50,40,30,30,20], and ends as
    /// [50,40,35,30,20]. The placement assumes the table is already in descending order.
    /// </summary>
    void SetHighScore(int newScore, string newInitials)
    {
        HighScore[] scores = GetHighScores();

        int scoreDown = -1;

        for (int i = 0; i < scores.Length; i++)
        {
            if (newScore > scores[i].score)
            {
                scoreDown = i;
                break;
            }
        }

        if (scoreDown >= 0)
        {
            for (int i = scores.Length - 1; i > scoreDown; i--)
            {
                scores[i] = scores[i - 1];
            }

            // A fresh object goes into the freed slot, so the shifted neighbour that shares the
            // old reference is left untouched.
            scores[scoreDown] = new HighScore();
            scores[scoreDown].score = newScore;
            scores[scoreDown].initials = newInitials;

            SetHighScores(scores);
        }
    }
    #endregion

    void UpdateScore()
    {
        // Also copies the score into StatsTracker.riesaPoints on every frame of play.
        DrawString(score.ToString(), Vector3.forward * gameOverSize, scoreSize, scoreColor);
        StatsTracker.riesaPoints = score;
    }
    #endregion

    #region Drawing
    /// <summary>
    /// Draws a string of characters.
    /// </summary>
    void DrawString(string str, Vector3 pos, float fontSize, Color color)
    {
        // Each character sits on a 2x3 grid of points, fontSize tall and fontSize/2 wide, using up
        // to eleven fixed segments: the outer sides, the three horizontals and the diagonals of
        // both halves. For example, fontSize 0.28 puts the points at ±0.07 in x and ±0.14 in y.
        float halfSize = fontSize * 0.5f;
        float halfWidthSize = fontSize * 0.25f;

        Vector3[] digitBoxPoints = new Vector3[6];
        LaserEdge[] digitShapeEdges = new LaserEdge[11];

        //Char coordinates using fontSize as base size.
        digitBoxPoints[0] = Vector3.up * halfSize + Vector3.right * halfWidthSize;
        digitBoxPoints[1] = Vector3.up * halfSize + -Vector3.right * halfWidthSize;
        digitBoxPoints[2] = Vector3.right * halfWidthSize;
        digitBoxPoints[3] = -Vector3.right * halfWidthSize;
        digitBoxPoints[4] = -Vector3.up * halfSize + Vector3.right * halfWidthSize;
        digitBoxPoints[5] = -Vector3.up * halfSize + -Vector3.right * halfWidthSize;

        //Connecting all of the points above together.
        digitShapeEdges[0] = new LaserEdge(digitBoxPoints[0], digitBoxPoints[1], scoreColor);
        digitShapeEdges[1] = new LaserEdge(digitBoxPoints[0], digitBoxPoints[2], scoreColor);
        digitShapeEdges[2] = new LaserEdge(digitBoxPoints[0], digitBoxPoints[3], scoreColor);
        digitShapeEdges[3] = new LaserEdge(digitBoxPoints[1], digitBoxPoints[2], scoreColor);
        digitShapeEdges[4] = new LaserEdge(digitBoxPoints[1], digitBoxPoints[3], scoreColor);
        digitShapeEdges[5] = new LaserEdge(digitBoxPoints[2], digitBoxPoints[3], scoreColor);
        digitShapeEdges[6] = new LaserEdge(digitBoxPoints[2], digitBoxPoints[4], scoreColor);
        digitShapeEdges[7] = new LaserEdge(digitBoxPoints[2], digitBoxPoints[5], scoreColor);
        digitShapeEdges[8] = new LaserEdge(digitBoxPoints[3], digitBoxPoints[4], scoreColor);
        digitShapeEdges[9] = new LaserEdge(digitBoxPoints[3], digitBoxPoints[5], scoreColor);
        digitShapeEdges[10] = new LaserEdge(digitBoxPoints[4], digitBoxPoints[5], scoreColor);

        //Drawing string.
        for (int i = 0; i < str.Length; i++)
        {
            //Char as boolean per line per char.
            bool[] p = Singleton<ArcadeFont>.instance.GetDigit(str[i]);

            // ArcadeFont returns one flag per template segment, so its arrays must not be longer
            // than 11.
            for (int ln = 0; ln < p.Length; ln++)
            {
                if (p[ln])
                {
                    //Which char position we're drawing.
                    float charWidth = str.Length * fontSize * 0.5f - fontSize * i;

                    // The first character gets the largest rightward offset, and each next
                    // character sits fontSize further left. For example, two characters at 0.28
                    // get offsets 0.28 and 0.
                    LaserEdge line = new LaserEdge(pos + digitShapeEdges[ln].startPoint + Vector3.right * charWidth, pos + digitShapeEdges[ln].endPoint + Vector3.right * charWidth, color);

                    AddEdge(line);
                }
            }
        }
    }
    #endregion

    #region Arcade stuff
    /// <summary>
    /// Returns the block pattern logic-wise unlimited :-).
    /// </summary>
    /// <returns></returns>
	BlockPattern GetCurrentBlockPattern()
	{
        // Once the run count is exceeded, a new template is picked at random, and it may be the
        // same one again.
        if (currentBlockPatternSpawnCount > maxBlockPatternSpawnCount)
        {
            currentBlockPatternSpawnCount = 0;
            maxBlockPatternSpawnCount = Random.Range(10, 20);

            currentBlockPattern = Random.Range(0, blockPatterns.Length);
        }

        currentBlockPatternSpawnCount++;

        BlockPattern keepBlockPattern = new BlockPattern(twistAmount);
        // Shares the template's wall array; only killerAt belongs to this block.
        keepBlockPattern.usedBlocks = blockPatterns[currentBlockPattern].usedBlocks;

        // From a score above 200, every block gets killers. indexB is re-rolled half of the time,
        // or always at density -1 and below.
        if (killerDensity <= 0)
        {
            int index = Random.Range(0, pointAmount);
            int indexB = index;

            if (Random.value > 0.5f || killerDensity <= -1)
            {
                indexB = Random.Range(0, pointAmount);
            }

            keepBlockPattern.killerAt[index] = true;

            // The two rolls can land on the same point, so a block can still end up with a single
            // killer.
            if (index != indexB)
            {
                keepBlockPattern.killerAt[indexB] = true;
            }

            // At density -2, there is a further half chance of a third killer, which is skipped if
            // it collides with either earlier point.
            if (killerDensity == -2)
            {
                if (Random.value > 0.5f)
                {
                    int indexC = Random.Range(0, pointAmount);

                    if (indexC != indexB && indexC != index)
                    {
                        keepBlockPattern.killerAt[indexC] = true;
                    }
                }
            }
        }
        else if (blocksSinceLastKiller >= killerDensity)
        {
            // After a killer the counter ends at 1. With density 3, the next calls see 1 and 2 and
            // are skipped, and the third sees 3, so every third block carries one killer.
            blocksSinceLastKiller = 0;
            keepBlockPattern.killerAt[Random.Range(0, pointAmount)] = true;
        }

        blocksSinceLastKiller++;

        // The next block starts rotated 10 degrees further, matching the end ring of this one.
        twistAmount += twistAmountToAdd;

        return keepBlockPattern;
    }

	/// <summary>
	/// Draws one block as eight lengthwise edges from a start ring at startDepth to an end ring at
	/// endDepth, plus the start-ring sides flagged in usedBlocks and a star for each flagged
	/// killer.
	/// </summary>
	void CreatePlayfieldBlock(float startDepth, float endDepth, BlockPattern blockPattern)
	{
        LaserEdge startToNextEdge = null;
        LaserEdge firstEdge = null;

        Color keepWallCol = wallColor;

        if (playerIsAlive == false)
        {
            // With no live player (booting or game over), the walls flicker in a new random color
            // each frame.
            keepWallCol = new Color(Random.value, Random.value, Random.value);
        }

        killerAngle += killerSpinSpeed * Time.deltaTime;
        if (killerAngle > 360)
        {
            killerAngle = 0;
        }

		for(int i = 0; i < pointAmount; i++)
		{
            float angleInRadians = (blockPattern.twistAmount + (i * angle)) * Mathf.Deg2Rad;
            Vector2 point = new Vector2(radius * Mathf.Cos(angleInRadians), radius * Mathf.Sin(angleInRadians));
            Vector3 startPoint = new Vector3(point.x, point.y, startDepth);

            // The end ring is rotated twistAmountToAdd past the start ring, which gives the
            // twisted look and matches the next block's start ring.
            angleInRadians = (blockPattern.twistAmount + twistAmountToAdd + ( i * angle)) * Mathf.Deg2Rad;
            point = new Vector2(radius * Mathf.Cos(angleInRadians), radius * Mathf.Sin(angleInRadians));
            Vector3 endPoint = new Vector3(point.x, point.y, endDepth);

            LaserEdge edge = new LaserEdge(startPoint, endPoint, keepWallCol);
            AddEdge(edge);

            if (firstEdge == null)
            {
                firstEdge = edge;
            }

            if (startToNextEdge != null)
            {
                // A side joins the previous point to this one, so index 0 is handled after the
                // loop, once point 7 is known.
                if (blockPattern.usedBlocks[i])
                {
                    AddEdge(new LaserEdge(startToNextEdge.startPoint, edge.startPoint, keepWallCol));
                }
            }

            startToNextEdge = edge;

            // Killers are drawn and tested only while the player is alive, so after death they
            // vanish from the draining blocks.
            if (blockPattern.killerAt[i] && playerIsAlive)
            {
                //Drawing "death star" in front of block.
                float spokeAngle = 360f / 16;
                for (int a = 0; a < 16; a++)
                {
                    angleInRadians = ((a * spokeAngle) + this.killerAngle) * Mathf.Deg2Rad;
                    Vector3 height = new Vector3(killerRadius * Mathf.Cos(angleInRadians), killerRadius * Mathf.Sin(angleInRadians), 0);

                    AddEdge(new LaserEdge(edge.startPoint, edge.startPoint + height, killerColor));
                }

                // The full 3D distance is used, so a hit needs the block's start depth to be
                // within killerRadius of the player's local position as well as the angle to
                // match.
                CheckForPlayerDeath(edge.startPoint, killerRadius);
            }
		}

        // Closes the ring from point 7 back to point 0.
        if (blockPattern.usedBlocks[0])
        {
            AddEdge(new LaserEdge(startToNextEdge.startPoint, firstEdge.startPoint, wallColor));
        }
	}

	List<LaserEdge> edges = new List<LaserEdge>();

    float projectionForce = 0.1f;
	/// <summary>
	/// Every edge adds exactly three entries: the edge itself and two faint lines to the nearest
	/// emitter. GenerateMesh reads edges in these triples, so anything added to edges must go
	/// through here.
	/// </summary>
	void AddEdge(LaserEdge edge)
    {
        edges.Add(edge);                                            

        Vector3 projectionDockAt = FindClosestEmitter((edge.startPoint + edge.endPoint) * 0.5f);

        // Projection lines keep the edge color at 10% of its alpha.
        Color projectionColor = new Color(edge.color.r, edge.color.g, edge.color.b, edge.color.a * projectionForce);

        //projections
        edges.Add(new LaserEdge(edge.startPoint, projectionDockAt, projectionColor));
        edges.Add(new LaserEdge(edge.endPoint, projectionDockAt, projectionColor));
    }

    /// <summary>
    /// Compares the point with each emitter's localPosition, keeping the first of any equally close
    /// ones.
    /// </summary>
    Vector3 FindClosestEmitter(Vector3 point)
    {
        Vector3 keepEmitterPos = laserEmitters[0].localPosition;
        float distance = Vector3.Distance(point, laserEmitters[0].localPosition);

        for(int i = 1; i < laserEmitters.Length; i++)
        {
            if(Vector3.Distance(point, laserEmitters[i].localPosition) < distance)
            {
                distance = Vector3.Distance(point, laserEmitters[i].localPosition);
                keepEmitterPos = laserEmitters[i].localPosition;
            }
        }

        return keepEmitterPos;
    }

    /// <summary>
    /// Rotates about the machine's forward axis through playerOrigin, choosing the direction from
    /// isPlayerRotatingCW each frame.
    /// </summary>
    void RotatePlayer()
    {
        if (isPlayerRotatingCW)
        {
            player.RotateAround(playerOrigin.position, transform.forward, playerRotateSpeed * Time.deltaTime);
        }
        else
        {
            player.RotateAround(playerOrigin.position, transform.forward, -playerRotateSpeed * Time.deltaTime);
        }
    }

    //Death is just something we have to face.
    void CheckForPlayerDeath(Vector3 point, float distance)
    {
        // Death switches straight to game over and starts the 4-second timer; blocks keep
        // scrolling without new spawns.
        if (Vector3.Distance(point, player.localPosition) < distance)
        {
            playerIsAlive = false;
            gameOverTimer = Time.time + gameOverTime;

            gameState = ArcadeGameState.gameOver;
            Sound.PlaySound("arcade_game_over", gameObject, 1);

            // The high-score sound follows the game-over sound with a 1-second delay.
            if (IsHighScore(score))
            {
                Sound.PlaySoundDelayed("arcade_high_score", 1, gameObject, 1);
            }
        }
    }
    #endregion

    #region Update
    /// <summary>
    /// Edges are rebuilt from scratch each frame; LateUpdate then meshes whatever the current state
    /// added. The off state adds nothing.
    /// </summary>
    void Update()
    {
        edges.Clear();

        switch (gameState)
        {
            case ArcadeGameState.game:
                UpdateScrollSpeed();
                UpdatePlayer();
                UpdateBlocks();

                UpdateScore();

                break;
            case ArcadeGameState.title:

                UpdateTitle();
                break;
            case ArcadeGameState.nameInput:

                UpdateNameInput();
                break;
            case ArcadeGameState.gameOver:

                UpdateBlocks();
                UpdateGameOver();

                break;
            case ArcadeGameState.booting:

                UpdateBlocks();
                UpdateBoot();

                break;
        }

        // Music runs only in the game state and is stopped on the first frame of any other state.
        if (gameState != ArcadeGameState.game)
        {
            if (music != null)
            {
                if (music.IsPlaying())
                {
                    music.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Toggles power. Switching on starts a boot run: one block, no player, and double the maximum
    /// scroll speed, which stays in place because UpdateScrollSpeed is skipped while booting.
    /// </summary>
    public void PowerButton()
    {
        if(gameState != ArcadeGameState.off)
        {
            gameState = ArcadeGameState.off;
        }
        else
        {
            playerIsAlive = false;
            blocks.Clear();
            blocks.Add(new Block(GetCurrentBlockPattern()));
            scrollSpeed = maxScrollSpeed * 2;

            // After bootTime (6 s), UpdateBoot moves to the title screen.
            bootTimer = Time.time + bootTime;
            gameState = ArcadeGameState.booting;

            Sound.PlaySoundDelayed("arcade_start_jingle", 0.73f, gameObject, 1);
        }
    }

    #region Game mode updates

    float bootTime = 6;
    float bootTimer = 0;

    void UpdateBoot()
    {
        if (Time.time > bootTimer)
        {
            gameState = ArcadeGameState.title;
        }
    }

    /// <summary>
    /// At the start speed of 0.5, the half-speed mark of 1.25 is reached after 18.75 s, when
    /// density drops from 3 to 2.
    /// </summary>
    void UpdateScrollSpeed()
    {
        if (scrollSpeed <= maxScrollSpeed)
        {
            scrollSpeed += scrollSpeedUpRate * Time.deltaTime;

            // Once at the cap, the outer test still passes each frame, so density is set back to 1
            // every frame unless the score rules below override it.
            if (scrollSpeed >= maxScrollSpeed)
            {
                scrollSpeed = maxScrollSpeed;
                killerDensity = 1;
            }
            
            if (killerDensity == startKillerDensity && scrollSpeed > maxScrollSpeed * 0.5f)
            {
                killerDensity = 2;
            }
        }

        // Score thresholds are checked every frame after the speed rules, so they win. Above 200
        // points, every block has killers.
        if (score > 400)
        {
            killerDensity = -2;
        }
        else if (score > 300)
        {
            killerDensity = -1;
        }
        else if (score > 200)
        {
            killerDensity = 0;
        }
    }

    /// <summary>
    /// Draws the marker as five lines meeting at a point 0.2 behind the player: one from its centre
    /// and four from 0.1 up, down, right and left.
    /// </summary>
    void UpdatePlayer()
    {
        if (!playerIsAlive)
        {
            return;
        }

        RotatePlayer();

        float thickness = gameOverSize;
        Vector3 endPoint = player.localPosition - Vector3.forward * 0.2f;

        AddEdge(new LaserEdge(player.localPosition, endPoint, playerColor));
        AddEdge(new LaserEdge(player.localPosition + Vector3.up * thickness, endPoint, playerColor));
        AddEdge(new LaserEdge(player.localPosition + Vector3.down * thickness, endPoint, playerColor));
        AddEdge(new LaserEdge(player.localPosition + Vector3.right * thickness, endPoint, playerColor));
        AddEdge(new LaserEdge(player.localPosition + Vector3.left * thickness, endPoint, playerColor));
    }

    /// <summary>
    /// A block's start grows from depth 0. On first reaching 0.5, it is clamped once and flags a
    /// new row, and from then on its end follows. The start stops at 2.9; when the end gets there,
    /// the block is removed.
    /// </summary>
    void UpdateBlocks()
    {
        int scoreIndex = -1;
        bool createdRow = false;

        for (int i = 0; i < blocks.Count; i++)
        {
            blocks[i].start += Time.deltaTime * scrollSpeed;

            if (blocks[i].start >= playDistance)
            {
                blocks[i].start = playDistance;
                blocks[i].blockPattern.EraseKillers();
            }

            // This one-time clamp spaces spawns exactly blockLenght apart. At speed 0.5, for
            // example, a new block enters about every second.
            if (blocks[i].start >= blockLenght)
            {
                if (blocks[i].createdBlockFrom == false)
                {
                    createdRow = true;
                    blocks[i].createdBlockFrom = true;
                    blocks[i].start = blockLenght;
                }
                else
                {
                    blocks[i].end += Time.deltaTime * scrollSpeed;

                    if (blocks[i].end >= playDistance)
                    {
                        scoreIndex = i;
                    }
                }
            }

            CreatePlayfieldBlock(blocks[i].start, blocks[i].end, blocks[i].blockPattern);
        }

        // At most one block is removed per frame: the last one found past playDistance.
        if (scoreIndex >= 0)
        {
            blocks.RemoveAt(scoreIndex);

            if (playerIsAlive)
            {
                score++;
                Sound.PlaySound("arcade_score", gameObject, 0.2f);
            }
        }

        if (createdRow)
		{
            // New blocks spawn only in play or during boot, so in game over the remaining blocks
            // drain away.
            if (playerIsAlive || gameState == ArcadeGameState.booting)
            {
                blocks.Add(new Block(GetCurrentBlockPattern()));
            }
        }
    }
    #endregion
    #endregion

    #region Mesh magic
    //Texture used for all drawing. 
    public Material renderingMaterial;

    /// <summary>
    /// Created lazily by GenerateMesh along with the MeshFilter and MeshRenderer it adds to this
    /// object.
    /// </summary>
    Mesh mesh;
    List<Vector3> vertices;
    List<int> indices;
    List<Vector2> uvs;
    List<Color> colors;

    MeshFilter meshFilter;
    MeshRenderer meshRenderer;

    /// <summary>
    /// Runs after every Update, so the edge list is complete before it is meshed.
    /// </summary>
    void LateUpdate()
    {
        GenerateMesh();
    }
    #endregion

    #region Particles
    //Using the plugin "Particle Playground" to make the particles.
    public ParticlePlayground.PlaygroundParticlesC particleSys;

    [Range(0.0005f, 0.1f)]
    public float particleEmitDistance = 0.01f;
    public byte particleAlpha = 255;

    /// <summary>
    /// Turns each edge triple into one triangle (edge start, edge end, emitter) and emits particles
    /// along the edge. Particle brightness fades with the player's distance from the machine.
    /// </summary>
    void GenerateMesh()
    {
        if (mesh == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = renderingMaterial;

            mesh = new Mesh();
            vertices = new List<Vector3>();
            indices = new List<int>();
            uvs = new List<Vector2>();
            colors = new List<Color>();
        }
        //Clearing mesh up.
        vertices.Clear();
        indices.Clear();
        uvs.Clear();
        colors.Clear();

        //The closer the player is to the game, the brighter the particles,
        //far away they are disabled.
        if (Player.instance != null)
        {
            float maxBrightParticleDist = 3.0f;
            float particleFadeDist = 0.25f;

            Vector3 screenDistance = transform.position - Player.instance.transform.position;

            // Alpha is 255 times clamp01(3 − 0.25·distance) squared. Up to 8 units it stays at
            // 255; at 10 it is about 63; from 12 on it is 0 and the particles are disabled.
            float fadeParticles = maxBrightParticleDist - particleFadeDist * screenDistance.magnitude;

            particleAlpha = (byte)(255 * (Mathf.Pow(Mathf.Clamp01(fadeParticles), 2)));

            bool doParticles = particleAlpha > 0;
            if (doParticles != particleSys.enabled)
            {
                particleSys.enabled = doParticles;
            }

            // Returning here leaves the previous mesh on the filter, so the last drawn frame stays
            // visible. Without a Player instance, the particle check is skipped entirely.
            if (particleSys.enabled == false || particleSys.IsReady() == false)
            {
                return;
            }
        }

        //Processing each edge.
        for (int i = 0, a = 0; i < edges.Count; i += 3)
        {
            // Steps by three: only the first edge of each triple gives points and color, and the
            // projection edges supply just the emitter position.
            Vector3 edgeStart = edges[i].startPoint;
            Vector3 edgeEnd = edges[i].endPoint;

            //Third point is the emitter the edge is projected from.
            Vector3 projectorPoint = edges[i + 1].endPoint;

            // The same wobble function is used for both ends, so points shared by several edges
            // move together.
            vertices.Add(edgeStart + GetRandomOffset(edgeStart));
            vertices.Add(edgeEnd + GetRandomOffset(edgeEnd));
            vertices.Add(projectorPoint);

            indices.Add(a++);
            indices.Add(a++);
            indices.Add(a++);
            //Same UVs for all rays.
            uvs.Add(new Vector2(0, 0));
            uvs.Add(new Vector2(1, 0));
            // U runs across the edge from 0 to 1, and V reaches 1 at the emitter with a random U,
            // so the beam texture shifts each frame.
            uvs.Add(new Vector2(UnityEngine.Random.value, 1));
            colors.Add(edges[i].color);
            colors.Add(edges[i].color);
            colors.Add(edges[i].color);

            /////////////////////////////
            //Particle magic bit.
            Color32 keepEdgeColor = edges[i].color;
            keepEdgeColor.a = particleAlpha;

            float edgeLenght = (edgeEnd - edgeStart).magnitude;

            // Emits about length / particleEmitDistance particles, for example 50 for a 0.5-long
            // edge at 0.01. A zero-length edge emits none, which avoids dividing by zero.
            for (float dist = 0; dist < edgeLenght; dist += particleEmitDistance)
            {
                particleSys.Emit(Vector3.Lerp(edgeStart, edgeEnd, dist / edgeLenght), Vector3.zero, keepEdgeColor);
            }
        }

        // Cleared first so that the old triangles never refer past the end of a shorter new vertex
        // array.
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.triangles = indices.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.colors = colors.ToArray();

        meshFilter.sharedMesh = mesh;

        // The inner value only adds once the sine passes 0.8, so turbulence sits at 5 most of the
        // time and peaks at 5 + 300 × 0.2 = 65 in short bursts.
        particleSys.turbulenceStrength = 5 + 300 * Mathf.Clamp01(-0.8f + Mathf.Sin(Time.time * 0.23f + Mathf.Sin(Time.time * 3.2f) + Mathf.Sin(Time.time * 2.3f)));
    }

    //Small wobbling offsets to make the lines look less static.
    Vector3 GetRandomOffset(Vector3 pos)
    {
        // Each axis is a sine of position and time scaled by 0.01, so points move at most 0.01 per
        // axis, and equal positions get equal offsets.
        return 0.01f * new Vector3(Mathf.Sin(pos.z * 16 + pos.y * 14 + Time.time * 4.34f + Mathf.Sin(Time.time * 2.57f)), 
            Mathf.Sin(pos.x * 12.3f + pos.z * 18 + Time.time * 3.49f + Mathf.Sin(Time.time * 1.3f)), 
            Mathf.Sin(pos.x * 5.36f + pos.y * 9.9f + Time.time * 5.45f + Mathf.Sin(Time.time * 4.34f))); 
    }
    #endregion
}
