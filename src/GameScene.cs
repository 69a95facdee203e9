/*
 * Runs the shop scene: Awake sets the singleton, sorting orders and click callbacks, and Start
 * builds the placement grid, the player, restored customers, placed equipment and dropped objects
 * from GameData and TempData. A once-per-second tick draws new customers by chance and counts down
 * promotions. The onFinish methods settle money and materials between customers and the player
 * after crafting, enchanting, repairing or upgrading. Edit mode pauses the shop so equipment can
 * be dragged between the stash strip and the grid, and onPutEquipment decides where a drop lands.
 * The sprite lists held here mirror GameData and are kept in step by the add, remove and clear
 * methods.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// Scene controller for the shop; the static instance field gives other objects access to it.
/// </summary>
public class GameScene : MyScene
{
    // here defines a rectangle area for walking
    // when character is inside this area, the position y can be changed
    // if it's outside this area, the position y cannot be changed
    public const float BOUNDARY_X = 2.4f;
    
    // the minimal value for generating a monster per second
    private const int GENERATE_MONSTER_CHANCE_MIN = 15;
    // the maximal value for generating a monster per second
    private const int GENERATE_MONSTER_CHANCE_MAX = 35;
    // the chance to generate a wild monster per second
    private const int GENERATE_WILD_MONSTER_CHANCE = 30;

    // the number of monster brought to shop during a promotion
    private const int PORMOTION_BRING_MONSTER_COUNT = 5;

    // for testing grids of items
    private const bool TESTING_SHOW_GRID = false;

    // members
    
    public GameObject toolbar;
    /// <summary>
    /// Toolbar and navigation buttons; several are hidden during the tutorial and shown again by
    /// finishBasicTutorial, edit mode and the tutorial checks in Start.
    /// </summary>
    public GameObject btnBack;
    public GameObject btnPause;
    public GameObject btnReward;
    public GameObject btnSkill;
    public GameObject btnAnalytics;
    public GameObject btnCustomer;
    public GameObject btnMaterial;
    public GameObject btnEquipment;
    public GameObject btnArrange;
    /// <summary>
    /// Panel, stash area and grid area are active only while edit mode is on; Awake and leaving
    /// edit mode deactivate them.
    /// </summary>
    public GameObject editModePanel;
    public GameObject btnArrangeDone;
    public GameObject stashAreaTitle;
    public GameObject gridAreaTitle;
    public GameObject backgroundImg;
    public GameObject wallPanel;
    public GameObject depository;
    /// <summary>
    /// The three maker sprites get their dataobj from GameData in Awake, and their visible parts
    /// are switched by the update...MakerDisplay methods according to maker level.
    /// </summary>
    public ItemMakerSprite weaponMaker;
    public ItemMakerSprite armorMaker;
    public ItemMakerSprite potionMaker;
    /// <summary>
    /// Cabinets get sorting orders offset by -10 in Awake, and the crystal ball, prize cup,
    /// handbook, depository and switcher are drawn one order above the last cabinet.
    /// </summary>
    public GameObject[] cabients;
    public GameObject crystalBall;
    public GameObject prizeCup;
    public GameObject handbook;
    /// <summary>
    /// shopArea is the region tested by isMonsterInsideShopArea, using a monster's foot position.
    /// </summary>
    public GameObject shopArea;
    /// <summary>
    /// gridArea is the parent of the 12 by 17 placement grid that initGrids creates; a dropped
    /// equipment counts as placed when its bottom point falls inside it.
    /// </summary>
    public GameObject gridArea;
    /// <summary>
    /// stashArea must contain children named "Background" (the drop target) and "Display Panel"
    /// (the scrolling strip of stashed equipment), both looked up by name.
    /// </summary>
    public GameObject stashArea;
    /// <summary>
    /// doorOutsideArea is tested by isMonsterOnOutsideArea with a monster's foot position.
    /// </summary>
    public GameObject doorOutsideArea;
    /// <summary>
    /// New customers walking right spawn at a random point in leftSpawnArea, and the others in
    /// rightSpawnArea.
    /// </summary>
    public GameObject leftSpawnArea;
    public GameObject rightSpawnArea;
    /// <summary>
    /// Template for crafting progress panels; showCraftingItemPanel clones it, and its SpriteMask
    /// height is used as the progress fraction.
    /// </summary>
    public GameObject craftingItemPanel;
    /// <summary>
    /// Template cloned by showFlyingCraftedItem for the item that flies from a maker to its rack or
    /// the depository.
    /// </summary>
    public GameObject finishedItemPanel;
    public GameObject reviewBoard;
    public GameObject storeSign;
    public GameObject adBoard;
    public GameObject onSalePaper;
    public GameObject drawingBoard;
    public GameObject switcher;
    /// <summary>
    /// The two doors slide between open and closed positions in updateDoorPos and carry
    /// PolyNavObstacle components that block pathing while enabled.
    /// </summary>
    public GameObject leftDoor;
    public GameObject rightDoor;
    public GameObject lblReviewScore;
    /// <summary>
    /// Dropped items, gold, materials and garbage are placed at a random point inside one of these
    /// areas, picked by a random index over the array length, so the array needs at least one entry
    /// for those methods to work.
    /// </summary>
    public GameObject[] garbageAreas;
    /// <summary>
    /// Each front wall's children are drawn one order above the wall, and the doors one order below
    /// it.
    /// </summary>
    public GameObject[] frontWalls;
    public GameObject btnMapArea;
    public GameObject btnArenaArea;
    public GameObject btnMarketArea;
    public GameObject btnEvent;

    // dialog
    public EventView eventView;
    /// <summary>
    /// Scene-specific dialogs; each is registered through setupDialog in initDialogs, and most of
    /// them are reported by getCurrVisibleDialogs.
    /// </summary>
    public ItemMakerDialog itemMakerDlg;
    public UpgradeItemMakerDialog upgradeMakerDlg;
    public ItemListDialog itemListDlg;
    public MaterialListDialog materialListDlg;
    public MaterialInfoDialog materialInfoDlg;
    public MonsterListDialog monsterListDlg;
    public MonsterHandbookDialog monsterHandbookDlg;
    public MonsterBlacklistDialog monsterBlacklistDlg;
    public ReviewListDialog reviewListDlg;
    public EnchantItemDialog enchantItemDlg;
    public AchievementDialog achievementDlg;
    public DailyRewardDialog dailyRewardDlg;
    public EquipmentListDialog eqListDlg;
    public SkillTreeDialog skillTreeDlg;
    public AnalyticsDialog analyticsDlg;
    public EventInfoDialog eventInfoDlg;
    public ItemPrototypeDialog itemPrototypeDlg;
    public EquipmentInfoDialog eqInfoDlg;
    public TransformDialog transformDlg;
    public DrawBoardDialog drawBoardDlg;
    public DrawMonsterDialog drawMonsterDlg;

    // data
    private bool bEditMode = false;
    /// <summary>
    /// Accumulates frame time in seconds; Update subtracts 1 and calls tick whenever it passes one
    /// second.
    /// </summary>
    private float timeElapsed = 0f;
    /// <summary>
    /// Count of ticks since Start; tick reads it modulo 3 before incrementing it, so promotion
    /// waves fall on ticks 2, 5, 8 and so on.
    /// </summary>
    private int tickCount = 0;

    /// <summary>
    /// The equipment whose dialog is in use; didChooseMaterial, didChooseItem,
    /// didChooseDecomposeItems and showBlacklistDialog act on it.
    /// </summary>
    [HideInInspector] public EquipmentSprite selectedEQ;
    [HideInInspector] public MonsterSprite selectedMonster;
    /// <summary>
    /// When set, the next item chosen in the item list is offered to this customer; dialogWillHide
    /// clears it if the list closes in recommend mode.
    /// </summary>
    [HideInInspector] public MonsterSprite waitingRecommendMonster;

    /// <summary>
    /// Live customer sprites in the shop; generateMonster adds, and kickMonster, removeMonster and
    /// the F7 key remove.
    /// </summary>
    private List<MonsterSprite> monsters = new List<MonsterSprite>();
    /// <summary>
    /// Sprites of placed (non-stashed) equipment; stashEquipments holds the sprites shown in the
    /// edit-mode stash strip.
    /// </summary>
    private List<EquipmentSprite> equipments = new List<EquipmentSprite>();
    private List<EquipmentSprite> stashEquipments = new List<EquipmentSprite>();
    private List<GarbageSprite> garbages = new List<GarbageSprite>();
    private List<CollectableItem> collectableItems = new List<CollectableItem>();
    private List<Gold> lostGolds = new List<Gold>();
    private List<ItemMaterial> lostMaterials = new List<ItemMaterial>();
    /// <summary>
    /// All 204 placement cells created by initGrids, in row-major order starting from the bottom
    /// row.
    /// </summary>
    private List<Grid> grids = new List<Grid>();
    /// <summary>
    /// Cells marked as conflicting by checkGrids; clearErrorGrids resets their colour and empties
    /// this list.
    /// </summary>
    private List<Grid> errorGrids = new List<Grid>();

    /// <summary>
    /// Active crafting progress panels, each identified by the refId stored in its
    /// MyObject.custStr.
    /// </summary>
    private List<GameObject> craftingItemPanelList = new List<GameObject>();
    private List<MonsterSprite> testingMonsterList = new List<MonsterSprite>();

    /// <summary>
    /// When true, the next click on a maker is swallowed by onClickMaker, which also resets the
    /// flag.
    /// </summary>
    private bool bHasTriggerMaker = false;
    /// <summary>
    /// True while the doors slide; onClickSwitcher refuses clicks until the delayed callback in
    /// updateDoorPos clears it.
    /// </summary>
    private bool bDoorAnimating = false;

    /// <summary>
    /// Running width of the stash strip: the sum of each stashed equipment's width plus 0.2
    /// padding, used to place the next one and to size the scroller.
    /// </summary>
    private float totalStashEquipmentWidth = 0f;

    /// <summary>
    /// Set by the first GameScene to wake; a later duplicate destroys its own game object.
    /// </summary>
    public static GameScene instance = null;

    // constructor
    public GameScene() {}

    /// <summary>
    /// Prepares the static layout before Start: hides edit-mode and helper areas, assigns sorting
    /// orders so props stack correctly, connects click callbacks on interactive props and sets the
    /// door position from TempData.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(this.gameObject);

        // Fills the player info panel before anything else in the scene is built.
        showPlayerInfo(true);
        
        GameData.instance.checkAchievements();

        // Reused as the base sorting order for each group of props below; each group is placed
        // relative to the value read just before it.
        int minOrder = 0;
        
        // initialize game objects
        // ----------------------------------------------
        Utils.setOpacity(this.btnMapArea.gameObject, 0f);
        // These areas and buttons stay active but fully transparent, so they remain clickable or
        // testable without being seen.
        Utils.setOpacity(this.btnArenaArea.gameObject, 0f);
        Utils.setOpacity(this.btnMarketArea.gameObject, 0f);
        Utils.setOpacity(this.shopArea, 0f);
        Utils.setOpacity(this.gridArea, 0f);
        this.btnEvent.SetActive(false);
        this.eventView.gameObject.SetActive(false);
        this.gridArea.SetActive(false);
        this.stashArea.SetActive(false);
        this.editModePanel.SetActive(false);
        
        this.doorOutsideArea.SetActive(false);
        this.leftSpawnArea.SetActive(false);
        this.rightSpawnArea.SetActive(false);
        this.craftingItemPanel.SetActive(false);
        this.finishedItemPanel.SetActive(false);

        // The sale sign reflects whether a promotion is running; tick refreshes it every second.
        this.onSalePaper.SetActive(GameData.instance.isInPromotion());

        foreach (GameObject gobj in this.garbageAreas)
            gobj.SetActive(false);
        // Wall decorations start fully transparent.
        foreach (Transform tm in this.wallPanel.transform)
            Utils.setOpacity(tm.gameObject, 0f);

        // The template mask starts with zero height, so a cloned crafting panel shows none of its
        // item until updateCraftingItemPanelWithPercent raises the height toward 1.
        SpriteMask smask = this.craftingItemPanel.GetComponent<SpriteMask>();
        smask.size = new Vector2(1f, 0f);
        
        this.initSortingOrder(this.weaponMaker.gameObject);
        this.initSortingOrder(this.armorMaker.gameObject);
        this.initSortingOrder(this.potionMaker.gameObject);
        
        // Only the last cabinet's returned order survives the loop; with no cabinets minOrder
        // stays 0, and if the last one lacks MyObject it becomes -1, so the props below land at
        // order 1 or 0.
        for (int i = 0; i < this.cabients.Length; i++)
            minOrder = this.initSortingOrder(this.cabients[i], -10);
        Utils.setSortingOrder(this.crystalBall, minOrder + 1);
        Utils.setSortingOrder(this.prizeCup, minOrder + 1);
        Utils.setSortingOrder(this.handbook, minOrder + 1);
        Utils.setSortingOrder(this.depository, minOrder + 1);
        Utils.setSortingOrder(this.switcher, minOrder + 1);

        // Because the loop overwrites minOrder each time, the doors end up one order below the
        // last wall processed.
        foreach (GameObject gObj in this.frontWalls)
        {
            minOrder = gObj.GetComponent<MyObject>().initSortingOrder();
            foreach (Transform tm in gObj.transform)
            {
                Utils.setSortingOrder(tm, minOrder + 1);
            }
            Utils.setSortingOrder(this.leftDoor, minOrder - 1);
            Utils.setSortingOrder(this.rightDoor, minOrder - 1);
        }
        
        // Review board children are drawn one order above the board.
        minOrder = Utils.getSortingOrder(this.reviewBoard);
        foreach (Transform tm in this.reviewBoard.transform)
            Utils.setSortingOrder(tm.gameObject, minOrder + 1);

        minOrder = Utils.getSortingOrder(this.adBoard);
        Utils.setSortingOrder(this.onSalePaper, minOrder + 1);

        // Moving the toolbar to sibling index 0 makes it draw first among its UI siblings, so
        // other UI appears over it.
        this.toolbar.transform.SetSiblingIndex(0);
        // The enchant dialog is moved to the sibling index the item info dialog held, which
        // changes which of the two draws over the other.
        int index = this.itemInfoDlg.transform.GetSiblingIndex();
        this.enchantItemDlg.transform.SetSiblingIndex(index);

        // initMaker only wires the click callback; the maker's data comes from GameData right
        // after.
        this.initMaker(this.weaponMaker);
        this.weaponMaker.dataobj = GameData.instance.weaponMaker;
        this.initMaker(this.armorMaker);
        this.armorMaker.dataobj = GameData.instance.armorMaker;
        this.initMaker(this.potionMaker);
        this.potionMaker.dataobj = GameData.instance.potionMaker;

        MyObject myobj = null;
        
        // Each interactive prop gets its own click handler and the shared mouse-down routine from
        // the base scene.
        myobj = this.depository.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickDepository;
        myobj.onMouseDownCB = this.onMouseDownObjectRoutine;

        myobj = this.crystalBall.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickCrystallBall;
        myobj.onMouseDownCB = this.onMouseDownObjectRoutine;
        
        myobj = this.prizeCup.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickPrizeCup;
        myobj.onMouseDownCB = this.onMouseDownObjectRoutine;
        // Refreshes the achievement halo now that the prize cup's sorting order is set.
        this.updatePrizeCupDisplay();

        myobj = this.handbook.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickHandbook;
        myobj.onMouseDownCB = this.onMouseDownObjectRoutine;

        myobj = this.adBoard.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickAdPanel;
        myobj.onMouseDownCB = this.onMouseDownObjectRoutine;

        myobj = this.storeSign.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickSign;
        myobj.onMouseDownCB = this.onMouseDownObjectRoutine;

        myobj = this.switcher.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickSwitcher;
        myobj.onMouseDownCB = this.onMouseDownObjectRoutine;

        myobj = this.drawingBoard.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickDrawingBoard;
        myobj.onMouseDownCB = this.onMouseDownObjectRoutine;
        // Loads any saved drawing onto the drawing board.
        this.updateDrawingBoard();
        
        // Without animation, the doors snap straight to the open or closed position stored in
        // TempData.
        this.updateDoorPos();
    }

    // Use this for initialization
    protected override void Start()
    {
        // Builds the dynamic parts of the shop in dependency order: the grid, then the player
        // (callbacks, saved position, activation), then restored customers, maker and depository
        // looks, equipment and dropped objects, and finally the toolbar. Then it chooses between
        // the basic tutorial, the advance tutorial setup and the normal entry routine.
        base.Start();

        this.playerInfoPanel.gameObject.SetActive(true);
        
        // Resetting the tick counters makes the first tick fire about one second after Start.
        this.timeElapsed = 0f;
        this.tickCount = 0;

        this.initGrids(this.gridArea);
        this.createPlayer(Vector2.zero);
        // The player sprite is given the same remove and click callbacks as customers.
        this.assignMonsterWithCallbacks(this.player);
        this.player.setScene(this);
        this.player.loadPositionInShop();
        this.player.activate();
        this.player.idle();

        this.initMonsters();

        this.updateWeaponMakerDisplay();
        this.updateArmorMakerDisplay();
        this.updatePotionMakerDisplay();
        this.updateDepositoryDisplay();
        this.showReviewScores();
        this.showEquipments();
        this.showGarbages();
        this.showLostItems();
        this.showLostGolds();
        this.showLostMaterials();
        this.initTooblar();
        
        SoundManager.playBGM("BGM_game");

        // With the basic tutorial unfinished the scene is paused, masked and switched into
        // tutorial mode; with only the advance tutorial left, map and arena stay hidden and
        // tutorial state 100 starts only when some material type is below 10 or none is held.
        if (!Tutorial.isFinishedBasic())
        {
            this.pause();
            this.showMask();
            this.displayTutorialMode();
        }
        else if (!Tutorial.isFinishedAdvance())
        {
            this.btnMapArea.SetActive(false);
            this.btnArenaArea.SetActive(false);

            if (!this.isMaterialsEnough())
                this.tutorial.start(100, 1f);
        }

        // Runs after the tutorial branch in every case; initRoutine itself acts only when the
        // final story applies or all tutorials are done.
        this.initRoutine();
    }

    /// <summary>
    /// Shows an interstitial ad only in the non-full version with the server flag on, and only when
    /// the seconds since the last ad exceed Const.SHOW_AD_INTERVAL or are below -200000000; a shown
    /// ad restarts that timer. Returns whether an ad was shown.
    /// </summary>
    private bool attemptShowInterstitialAD()
    {
        bool isShown = false;

        if (!GameManager.isFullVersion() && ServerInfo.Instance.bPlayInterstitialAd)
        {
            int elapsedSeconds = TempData.instance.getElapsedSecondsFromLastShowADTime();
            if (elapsedSeconds > Const.SHOW_AD_INTERVAL || elapsedSeconds < -200000000)
            {
                ADManager.Instance.showStaticAD(1f);
                TempData.instance.resetLastShowADTime();
                isShown = true;
            }
        }
        return isShown;
    }

    /// <summary>
    /// Refreshes the remaining rewarded-video count, then plays a video if at least one remains; a
    /// zero count or a disabled server flag raises an alert and the error sound instead. Returns
    /// whether a video was started.
    /// </summary>
    private bool attemptShowVideoAD()
    {
        bool isShown = false;

        if (ServerInfo.Instance.bPlayRewardedVideoAd)
        {
            GameData.instance.updateRewardVideos();
            if (GameData.instance.remainRewardVideo > 0)
            {
                ADManager.Instance.showVideoAD();
                isShown = true;
            }
            else
            {
                this.alert("S_ALERT_AD_REWARDED_VIDEO_ZERO");
                SoundManager.playError();
            }
        }
        else
        {
            this.alert("S_ALERT_AD_REWARDED_VIDEO_DISABLED");
            SoundManager.playError();
        }

        return isShown;
    }

    /// <summary>
    /// Entry routine used after Start and after the app returns from the background. The final
    /// story takes priority; otherwise, once all tutorials are done, a close-shop tutorial
    /// suppresses the rest, and if none starts the daily reward, a pending or download event, the
    /// event button and an interstitial ad are offered in that order.
    /// </summary>
    private void initRoutine()
    {
        // Login time is checked before any reward or event test below reads it.
        GameData.instance.checkLastLoginTime();

        if (GameData.instance.isFinalBossKilled() && !GameData.instance.isStoryTriggered(StoryView.Index.Final))
        {
            this.showStory(StoryView.Index.Final, false);
        }
        else if (Tutorial.isFinishedAll())
        {
            bool isShowing = false;

            if (!isShowing)
                isShowing = this.showCloseShopTutorial();
            
            if (!isShowing)
            {
                if (GameData.instance.checkDailyReward())
                    this.dailyRewardDlg.show();
                
                // A pending event is shown right away; with none, the download event may be
                // offered instead.
                GameEvent ev = GameData.instance.checkEvent();
                if (ev != null)
                    this.showEvent(ev);
                else
                    this.showDownloadEvent();
                
                this.showEventButton();
                this.attemptShowInterstitialAD();
            }
        }
    }

    /// <summary>
    /// Prepares the scene for leaving or backgrounding: pauses everything, writes monster positions
    /// to TempData for initMonsters to restore, and stops the first decomposer and the first
    /// transformer found.
    /// </summary>
    private void exitRoutine()
    {
        this.pause();
        this.saveMonsterPosition();
        
        EquipmentSprite eqs = null;
        eqs = this.getTargetEquipmentSprite(Equipment.Type.Decomposer);
        if (eqs != null)
            eqs.stopOperating();
        
        eqs = this.getTargetEquipmentSprite(Equipment.Type.Transformer);
        if (eqs != null)
            eqs.stopOperating();
    }

    /// <summary>
    /// Registers every scene dialog with the base class; the analytics dialog's game object is then
    /// left active.
    /// </summary>
    protected override void initDialogs()
    {
        base.initDialogs();

        this.setupDialog(this.itemMakerDlg);
        this.setupDialog(this.upgradeMakerDlg);
        this.setupDialog(this.itemListDlg);
        this.setupDialog(this.materialListDlg);
        this.setupDialog(this.materialInfoDlg);
        this.setupDialog(this.monsterListDlg);
        this.setupDialog(this.monsterHandbookDlg);
        this.setupDialog(this.monsterBlacklistDlg);
        this.setupDialog(this.reviewListDlg);
        this.setupDialog(this.enchantItemDlg);
        this.setupDialog(this.achievementDlg);
        this.setupDialog(this.dailyRewardDlg);
        this.setupDialog(this.eqListDlg);
        this.setupDialog(this.skillTreeDlg);
        this.setupDialog(this.analyticsDlg);
        this.setupDialog(this.eventInfoDlg);
        this.setupDialog(this.itemPrototypeDlg);
        this.setupDialog(this.eqInfoDlg);
        this.setupDialog(this.transformDlg);
        this.setupDialog(this.drawBoardDlg);
        this.setupDialog(this.drawMonsterDlg);

        this.analyticsDlg.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets the localized captions of the done button and the two edit-mode titles.
    /// </summary>
    protected override void initText()
    {
        base.initText();

        String langStr = String.Empty;
        GameObject txtObj = null;
        
        langStr = Utils.getString("S_DONE");
        txtObj = this.btnArrangeDone.transform.Find("Text").gameObject;
        Utils.changeText(txtObj, langStr);

        txtObj = this.stashAreaTitle;
        Utils.changeText(txtObj, Utils.getString("S_STASH"));

        txtObj = this.gridAreaTitle;
        Utils.changeText(txtObj, Utils.getString("S_GRID_AREA_TITLE"));
    }

    /// <summary>
    /// Lays out 12 rows by 17 columns of grid cells starting from the area's bottom-left corner,
    /// each centred half a cell in. Example with 0.5-unit cells: row 1, column 2 sits at corner +
    /// (0.25 + 1.0, 0.25 + 0.5) = corner + (1.25, 0.75). Nothing is created if the prefab fails to
    /// load, and calling it again would append a second set to grids.
    /// </summary>
    public void initGrids(GameObject aGridArea)
    {
        // get the size and position of the grid area
        Vector2 pos = (Vector2) aGridArea.transform.position;
        // The centre minus half the size gives the bottom-left corner, which the cell offsets
        // below are added to.
        Vector2 size = Utils.getBoundarySize(aGridArea);
        pos.x -= size.x / 2f;
        pos.y -= size.y / 2f;

        GameObject orgGrid = Resources.Load("Prefabs/Grid", typeof(GameObject)) as GameObject;
        if (orgGrid != null)
        {
            // create Grid instances and place them into their appropriate positions
            for (int rowIndex = 0; rowIndex < 12; rowIndex++)
            {
                for (int colIndex = 0; colIndex < 17; colIndex++)
                {
                    // Each cell is measured right after instantiation and before reparenting, so
                    // its own size sets the spacing.
                    GameObject gobj = Instantiate(orgGrid, Vector3.zero, Quaternion.identity) as GameObject;
                    Vector2 gridSize = Utils.getBoundarySize(gobj);
                    gobj.transform.SetParent(aGridArea.transform);

                    float xPos = gridSize.x / 2f + gridSize.x * colIndex;
                    float yPos = gridSize.y / 2f + gridSize.y * rowIndex;
                    gobj.transform.position = pos + new Vector2(xPos, yPos);

                    Grid grid = gobj.GetComponent<Grid>();
                    grid.row = rowIndex;
                    grid.col = colIndex;
                    grid.initColor();

                    this.grids.Add(grid);
                }
            }
        }
    }

    /// <summary>
    /// Resets every cell; edit mode calls this before re-marking each placed equipment's cells.
    /// </summary>
    public void resetGrids()
    {
        foreach (Grid g in this.grids)
            g.reset();
    }

    /// <summary>
    /// Turns on tutorial mode: hides the testing panel and every toolbar and navigation button,
    /// then starts the tutorial from state -1.
    /// </summary>
    private void displayTutorialMode()
    {
        this.bTutorialEnabled = true;

        
        this.testingPanel.gameObject.SetActive(false);
        this.btnBack.SetActive(false);
        this.btnMapArea.SetActive(false);
        this.btnArenaArea.SetActive(false);
        this.btnMarketArea.SetActive(false);
        this.btnPause.SetActive(false);
        this.btnReward.SetActive(false);
        this.btnSkill.SetActive(false);
        this.btnAnalytics.SetActive(false);
        this.btnCustomer.SetActive(false);
        this.btnMaterial.SetActive(false);
        this.btnEquipment.SetActive(false);
        this.btnArrange.SetActive(false);
        
        this.tutorial.start(-1, 1f);
    }

    /// <summary>
    /// Leaves tutorial mode, showing the buttons and re-enabling the dialogs that the tutorial
    /// disabled; map and arena buttons are not shown here.
    /// </summary>
    public void finishBasicTutorial()
    {
        this.bTutorialEnabled = false;

        this.testingPanel.gameObject.SetActive(false);
        this.btnBack.SetActive(true);
        this.btnMarketArea.SetActive(true);
        this.btnPause.SetActive(true);
        this.btnReward.SetActive(true);
        this.btnSkill.SetActive(true);
        this.btnAnalytics.SetActive(true);
        this.btnCustomer.SetActive(true);
        this.btnMaterial.SetActive(true);
        this.btnEquipment.SetActive(true);
        this.btnArrange.SetActive(true);

        this.materialListDlg.enableGUI();
        this.itemListDlg.enableGUI();
        this.itemMakerDlg.enableGUI();
        this.itemInfoDlg.enableGUI();
        this.monsterInfoDlg.enableGUI();
        this.eqListDlg.enableGUI();
    }

    // Update is called once per frame
    protected override void Update()
    {
        // While paused no time accumulates, so ticks and the chance-based customer arrivals stop.
        base.Update();

        if (this.bPaused) return;
            
        // to count the elapsed time
        timeElapsed += UnityEngine.Time.deltaTime;
        // The remainder is kept, so a 2.5 s frame ticks once now, leaves 1.5, and ticks again next
        // frame; at most one tick runs per frame.
        if (timeElapsed > 1f) // to tick by every second
        {
            timeElapsed -= 1f;
            this.tick();
        }
    }

    /// <summary>
    /// Adds debug keys on top of the base scene's handling; they run only when the base returns
    /// true, and that same result is returned.
    /// </summary>
    protected override bool detectKeyCode()
    {
        if (base.detectKeyCode())
        {
            if (Input.GetKeyUp(KeyCode.Y))
            {
                this.testing2();
            }
            
            if (Input.GetKeyUp(KeyCode.U))
            {
                this.testing3();
            }

            // Each category is cleared both as scene objects and in GameData, so the clear
            // survives a reload.
            if (Input.GetKeyUp(KeyCode.F6)) // clear all garbages and lost items
            {
                this.clearGarbages();
                GameData.instance.clearGarbages();
                this.clearLostItems();
                GameData.instance.clearLostItems();
                this.clearLostMaterials();
                GameData.instance.clearLostMaterials();
                this.clearLostGolds();
                GameData.instance.clearLostGolds();

                // clear all items on racks
                List<Rack> racks = GameData.instance.getPresentedRacks();
                // Rack items are cleared in data only; showItems then redraws every rack.
                foreach (Rack r in racks)
                {
                    r.clearItems();
                }
                GameData.instance.clearStashItems();
                this.showItems();

                GameData.instance.clearSavedColor();
            }
            else if (Input.GetKeyUp(KeyCode.F7)) // clear all monsters in shop
            {
                // Coroutines are stopped before destroying each sprite, and the list is cleared
                // after the loop since it cannot change while being enumerated.
                GameData.instance.clearCustomers();
                foreach (MonsterSprite ms in monsters)
                {
                    ms.StopAllCoroutines();
                    Destroy(ms.gameObject);
                }
                monsters.Clear();

                this.monsterListDlg.bUpdateDisplay = true;
            }
            else if (Input.GetKeyUp(KeyCode.F8)) // trigger a game event
            {
                // Passes true to checkEvent and shows whatever event comes back.
                GameEvent ev = GameData.instance.checkEvent(true);
                if (ev != null)
                    this.showEvent(ev);
            }
            else if (Input.GetKeyUp(KeyCode.F9)) // finish tutorial
            {
                // Finishes both tutorials in one step, shows the map and arena buttons, and grants
                // 5000 money and 30 gems.
                this.finishBasicTutorial();
                this.tutorial.finish();
                this.btnMapArea.SetActive(true);
                this.btnArenaArea.SetActive(true);

                GameData.instance.playerData.increaseMoney(5000);
                GameData.instance.increaseGem(30);
                this.showPlayerInfo(true);
            }
            else if (Input.GetKeyUp(KeyCode.F10)) // show daily reward dialog
            {
                if (GameData.instance.checkDailyReward())
                    this.dailyRewardDlg.show();
            }
            else if (Input.GetKeyUp(KeyCode.F11)) // clear player progress
            {
                // Resets progress to level 1 with no skill points; gems and money are drained by
                // subtracting their current amounts.
                this.player.dataobj.assignLevel(1, true);
                GameData.instance.setSkillPoints(0);

                GameData.instance.decreaseGem(GameData.instance.getGem());
                
                this.player.dataobj.decreaseMoney(this.player.dataobj.money);
                GameData.instance.clearWeaponPrototypes();
                GameData.instance.clearArmorPrototypes();
                GameData.instance.clearPotionPrototypes();
                GameData.instance.clearMaterials();
                GameData.instance.clearReviews();
                this.showReviewScores();
                GameData.instance.clearTipCount();
                this.showPlayerInfo(true);
            }
            else if (Input.GetKeyUp(KeyCode.F12)) // for testing
            {
                // Level 99 with 98 skill points, matching one point per level gained.
                int playerLevel = 99;
                this.player.dataobj.assignLevel(playerLevel, true);
                GameData.instance.setSkillPoints(playerLevel - 1);

                GameData.instance.unlockAllCreatureTypes();
                GameData.instance.unlockAllItemAttrTypes();

                // Learns 8 weapon types at levels 1 to 10 (80 prototypes); the armour loop below
                // does the same, and the potion loop learns 18 types at levels 1 to 5 (90
                // prototypes).
                for (int tier = 0; tier < 10; tier++)
                {
                    for (int range = 0; range < 8; range++)
                    {
                        Weapon.Type type = (Weapon.Type) (1 + range);
                        int level = tier + 1;
                        GameData.instance.learnWeaponPrototype(type, level);
                    }
                }

                for (int tier = 0; tier < 10; tier++)
                {
                    for (int range = 0; range < 8; range++)
                    {
                        Armor.Type type = (Armor.Type) (1 + range);
                        int level = tier + 1;
                        GameData.instance.learnArmorPrototype(type, level);
                    }
                }

                for (int tier = 0; tier < 5; tier++)
                {
                    for (int range = 0; range < 18; range++)
                    {
                        Potion.Type type = (Potion.Type) (1 + range);
                        int level = tier + 1;
                        GameData.instance.learnPotionPrototype(type, level);
                    }
                }

                this.increaseMoney(500000);
                GameData.instance.increaseGem(3000);
                
                // Adds 300 of each material type in four numbered ranges: 10, 10, 12 and 28 types,
                // 60 in all.
                int matNumber = 300;
                for (int i = 0; i < 10; i++)
                {
                    ItemMaterial.Type type = (ItemMaterial.Type) (100 + i);
                    GameData.instance.increaseMaterial(type, matNumber);
                    type = (ItemMaterial.Type) (200 + i);
                    GameData.instance.increaseMaterial(type, matNumber);
                }
                for (int i = 0; i < 12; i++)
                {
                    ItemMaterial.Type type = (ItemMaterial.Type) (300 + i);
                    GameData.instance.increaseMaterial(type, matNumber);
                }
                for (int i = 0; i < 28; i++)
                {
                    ItemMaterial.Type type = (ItemMaterial.Type) (400 + i);
                    GameData.instance.increaseMaterial(type, matNumber);
                }
                
                this.showPlayerInfo(true);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Per-second game logic: counts down a running promotion, spawns promotion waves and random
    /// customers, starts the richman tutorial once a focused customer reaches the middle of the
    /// shop, runs the autosave, then advances tickCount.
    /// </summary>
    private void tick()
    {
        // reduce remain promotion time
        if (!this.bPaused && GameData.instance.remainPromotionTime > 0)
            GameData.instance.remainPromotionTime--;
        
        // Keeps the sale sign in step with the promotion countdown above.
        this.onSalePaper.SetActive(GameData.instance.isInPromotion());

        // generate a lot of monsters per 3 seconds if there are valid remainBoostMonsterWaves
        if (GameData.instance.remainPromotionMonsterWaves > 0 && (this.tickCount % 3) == 2)
        {
            // Each wave brings PORMOTION_BRING_MONSTER_COUNT customers at once and uses up one
            // remaining wave.
            for (int i = 0; i < PORMOTION_BRING_MONSTER_COUNT; i++)
                this.generateMonster();
            GameData.instance.remainPromotionMonsterWaves--;
        }

        // generate a monster to shop by random
        // and, check whether it can generate a parent monster
        if (GameData.instance != null && Tutorial.isFinishedPreBasic())
        {   
            // Chance grows with customer count: 15 customers gives factor 0.5, extra round(10) =
            // 10 and chance 25; 30 customers gives 35; 45 gives 45. A promotion adds 20, and the
            // Fame skill's effect value is added last.
            int monsterCount = GameData.instance.getCustomers().Count;

            float factor = (float) monsterCount / 30f;
            int extraChance = 20;

            int extra = Mathf.RoundToInt(extraChance * factor);
            int chance = GENERATE_MONSTER_CHANCE_MIN + extra;
            if (GameData.instance.isInPromotion()) chance += 20;

            // take the skill effect into consideration
            PlayerSkill.Type pType = PlayerSkill.Type.Fame;
            // The Fame skill's effect value is added straight to the percentage-style chance.
            PlayerSkill sk = PlayerSkill.getInstance(pType);
            int effectValue = sk.getEffectValue();
            chance += effectValue;

            if (Utils.chance(chance))
                this.generateMonster();
        }

        // check whether to show thief tutorial
        if (TempData.instance.focusedMonster != null)
        {
            // A foot x between -2 and 2 starts the richman tutorial; raising the tip count to 99
            // makes shouldShowRichmanTutorial return false from then on.
            Vector2 footPos = TempData.instance.focusedMonster.getFootPos();
            if (footPos.x > -2f && footPos.x < 2f)
            {
                String tipKey = Tutorial.getTipKey(Tutorial.RICHMAN_TUTORIAL_STATE);
                GameData.instance.increaseTipCount(tipKey, 99);
                this.tutorial.start(Tutorial.RICHMAN_TUTORIAL_STATE, 0f);
            }
        }

        // tickCount is incremented last, so this tick's modulo test saw the old value.
        this.processAutoSaveRoutine();
        tickCount++;
    }

    /// <summary>
    /// Reacts to dialogs closing: the prize cup halo, the selected monster, the toolbar badges, a
    /// forced resume after dialogs that paused the game, and the next tutorial step after the item
    /// list.
    /// </summary>
    protected override void dialogDidHide(MyDialog dlg)
    {
        base.dialogDidHide(dlg);

        if (dlg == this.achievementDlg) // special case
        {
            this.updatePrizeCupDisplay();
        }
        else if (dlg == this.monsterInfoDlg)
        {
            this.selectedMonster = null;
        }
        else if (dlg == this.skillTreeDlg || dlg == this.eqListDlg || dlg == this.monsterListDlg)
        {
            this.updateToolbar();
        }
        
        // The skill tree dialog pauses the game when opened, and the monster info dialog in
        // operating mode relies on this forced resume too.
        if (dlg == this.skillTreeDlg
            || (dlg == this.monsterInfoDlg && this.monsterInfoDlg.isForOperating()))
        {
            this.resume(true);
        }

        if (dlg == this.itemListDlg && this.bTutorialEnabled)
        {
            this.clearIndicators();
            this.showTutorial(37);
        }
    }

    /// <summary>
    /// Puts the halo one order above the cup and shows it only when some achievement is ready to
    /// collect.
    /// </summary>
    public void updatePrizeCupDisplay()
    {
        int minOrder = Utils.getSortingOrder(this.prizeCup);
        GameObject halo = this.prizeCup.transform.Find("Halo").gameObject;
        Utils.setSortingOrder(halo, minOrder + 1);
        halo.SetActive(GameData.instance.isHaveReachedAchievement());
    }

    /// <summary>
    /// Creates a customer sprite. With no data given, 30% of calls make a new wild monster and the
    /// rest pick a random stored customer not already present, returning null if all are present.
    /// Passed-in data keeps its own speed, type and direction; new picks get fresh ones. The sprite
    /// spawns on the side it walks away from, restored thieves resume stealing, and a richman that
    /// should trigger the tutorial is focused and slowed.
    /// </summary>
    public MonsterSprite generateMonster(Monster data = null)
    {
        // find the monster data by random
        if (data == null)
        {
            // generate a wild monster
            if (Utils.chance(GENERATE_WILD_MONSTER_CHANCE))
            {
                // Passes 3 to createNewMonsterData for a wild customer.
                data = GameManager.createNewMonsterData(3);
            }
            else
            {
                // search for a suitable monster from database
                List<Monster> customers = GameData.instance.getCustomers();
                // Shuffling a copy randomizes the pick without reordering GameData's own customer
                // list.
                List<Monster> candidates = new List<Monster>(customers);

                if (candidates.Count > 0)
                {
                    Utils.shuffle(candidates);
                    foreach (Monster m in candidates)
                    {
                        // Skipping present customers keeps the same monster from appearing twice,
                        // since bPresented is set below.
                        if (!m.bPresented)
                        {
                            data = m;
                            break;
                        }
                    }
                }
            }

            // Only data chosen here gets its speed, customer type and direction decided; callers
            // that pass data must have these set already.
            if (data != null)
            {
                data.decideSpeedInShop();
                data.decideCustomerType();
                data.decideDirection();
            }
        }

        // Returns null when no data was found or the prefab failed to load.
        if (data != null)
        {
            GameObject orgObj = Resources.Load("Prefabs/Monster", typeof(GameObject)) as GameObject;
            if (orgObj != null)
            {
                GameObject gObj = Instantiate(orgObj, Vector3.zero, Quaternion.identity) as GameObject;
                gObj.transform.SetParent(this.monsterLayer);
                gObj.name = data.type.ToString();

                MonsterSprite ms = gObj.GetComponent<MonsterSprite>();
                ms.initWithData(data);
                this.assignMonsterWithCallbacks(ms);
                ms.setScene(this);
                ms.initWalkSpeed();
                this.monsters.Add(ms);

                data.prepareForInShop();
                // Marked present so later random picks skip it; removeMonster calls
                // dataobj.reset() when the sprite leaves.
                data.bPresented = true;

                // A customer heading right spawns in the left area and one heading left in the
                // right area, so each walks across the shop.
                GameObject spawnPointObj = (ms.dataobj.bDirectionRight) ? this.leftSpawnArea : this.rightSpawnArea;
                Vector2 randomPos = Utils.getRandomPosWithin(spawnPointObj);
                ms.setFootPos(randomPos);
                ms.initSortingOrder();
                ms.showSign();

                // A thief that still carried its stolen item when the state was saved comes back
                // already in thief mode.
                if (data.isThief() && data.stolenItem != null)
                    ms.becomeThief();

                // onMonsterArrived is called when the customer arrives.
                ms.onArriveCB = this.onMonsterArrived;
                ms.activate();

                // The first richman while the tutorial is pending becomes TempData's focused
                // monster, which tick watches; its rush is cancelled and walk speed recomputed.
                if (data.customerType == Monster.CustomerType.Richman && this.shouldShowRichmanTutorial())
                {
                    TempData.instance.focusedMonster = ms;
                    data.bRush = false;
                    ms.initWalkSpeed();
                }

                return ms;
            }
            else
            {
                Utils.logWarning("cannot get the monster prefab!");
            }
        }

        return null;
    }

    private void onMonsterArrived(MonsterSprite m)
    {
        // something to do when a new customer come in shop
    }

    /// <summary>
    /// Linear search by reference to the data object; null data or no match returns null.
    /// </summary>
    public MonsterSprite findMonsterSpriteByData(Monster data)
    {
        if (data != null)
        {
            foreach (MonsterSprite ms in this.monsters)
            {
                if (ms.dataobj == data)
                    return ms;
            }
        }
        return null;
    }

    /// <summary>
    /// Searches placed equipment for the RackSprite whose data is the given rack object.
    /// </summary>
    public RackSprite findRackSpriteByData(Rack data)
    {
        if (data != null)
        {
            foreach (EquipmentSprite eqs in this.equipments)
            {
                RackSprite rs = eqs.GetComponent<RackSprite>();
                if (rs != null && rs.getData() == data)
                {
                    return rs;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Flags the list dialog to refresh on its next display, and shows it immediately when asked.
    /// </summary>
    public void updateMonsterListDialogDisplay(bool bImmediately = false)
    {
        this.monsterListDlg.bUpdateDisplay = true;
        if (bImmediately)
            this.monsterListDlg.show(MyDialog.AnimationMode.Slide);
    }

    public void showMonsterList(MonsterListDialog.Function func)
    {
        this.monsterListDlg.setFunction(func);
        this.monsterListDlg.show(MyDialog.AnimationMode.Slide);
    }

    public List<MonsterSprite> getMonsters()
    {
        return this.monsters;
    }

    /// <summary>
    /// Returns the first customer that is a thief and still shows its thief icon, or null.
    /// </summary>
    public MonsterSprite getThiefMonster()
    {
        foreach (MonsterSprite m in this.monsters)
        {
            if (m.dataobj.isThief() && m.isThiefIconExist())
            {
                return m;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first richman customer, or null.
    /// </summary>
    public MonsterSprite getRichmanMonster()
    {
        foreach (MonsterSprite m in this.monsters)
        {
            if (m.dataobj.isRichman())
            {
                return m;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when index is at or past the end of the list.
    /// </summary>
    public MonsterSprite getMonster(int index)
    {
        if (index < this.monsters.Count)
            return this.monsters[index];
        return null;
    }

    /// <summary>
    /// Removes the sprite from the list before kickout, so list-based checks no longer see it while
    /// it leaves; the sprite is not destroyed here.
    /// </summary>
    public void kickMonster(Monster m)
    {
        MonsterSprite ms = GameScene.instance.findMonsterSpriteByData(m);
        if (ms != null)
        {
            this.monsters.Remove(ms);
            ms.kickout();
        }
    }
    
    /// <summary>
    /// Callback given to every customer and the player as onRemoveCB: clears the data's in-shop
    /// state, drops it from the list and destroys the game object.
    /// </summary>
    private void removeMonster(MonsterSprite ms)
    {
        ms.dataobj.reset();
        this.monsters.Remove(ms);
        Destroy(ms.gameObject);
    }

    /// <summary>
    /// Plays smoke over the depository for 3 seconds, then destroys it, redraws the depository for
    /// its new level and plays the magic effect.
    /// </summary>
    public void updateDepositoryDisplayWithAnimation()
    {
        float delay = 3f;
        GameObject anim = this.playRotatingSmokeAnimation(this.depository.transform.position);
        Utils.setSortingOrder(anim, Utils.getSortingOrder(this.depository) + 5);

        Utils.delayProcess(delay, delegate ()
        {
            GameObject.Destroy(anim);
            this.updateDepositoryDisplay();

            this.playCastMagicAnimation(this.depository);
            SoundManager.play("cast_magic_5");
            return;
        });
    }

    /// <summary>
    /// Shows depository parts by tool level: all children are activated at base order +2 (bar at
    /// +1), then parts are hidden below level 5, 4, 3 and 2 in turn. Example: level 3 hides the top
    /// panel and password and keeps the bar and locker.
    /// </summary>
    public void updateDepositoryDisplay()
    {
        int level = GameData.instance.getToolLevel(BossItem.Type.Depository);

        GameObject locker = this.depository.transform.Find("Locker").gameObject;
        GameObject bar = this.depository.transform.Find("Bar").gameObject;
        GameObject password = this.depository.transform.Find("Password").gameObject;
        GameObject toppanel = this.depository.transform.Find("Top Panel").gameObject;

        int minOrder = Utils.getSortingOrder(this.depository);
        foreach (Transform tm in this.depository.transform)
        {
            Utils.setSortingOrder(tm.gameObject, minOrder + 2);
            tm.gameObject.SetActive(true);
        }
        Utils.setSortingOrder(bar, minOrder + 1);

        if (level < 5)
        {
            toppanel.SetActive(false);
        }
        if (level < 4)
        {
            password.SetActive(false);
        }
        if (level < 3)
        {
            bar.SetActive(false);
        }
        if (level < 2)
        {
            locker.SetActive(false);
        }
    }

    /// <summary>
    /// Finds the sprite for the maker's type and refreshes it; a null maker only logs a warning.
    /// </summary>
    public void updateItemMakerDisplay(ItemMaker maker)
    {
        if (maker != null)
        {
            ItemMakerSprite ims = this.getItemMakerSpriteByData(maker);
            this.updateItemMakerDisplay(ims);
        }
        else
        {
            this.logWarning("maker is null!");
        }
    }

    /// <summary>
    /// Dispatches to the per-type display method by the sprite's maker type.
    /// </summary>
    private void updateItemMakerDisplay(ItemMakerSprite ims)
    {
        if (ims.dataobj != null)
        {
            ItemMaker.Type type = ims.dataobj.type;
            switch (type)
            {
                case ItemMaker.Type.WeaponMaker:
                    this.updateWeaponMakerDisplay();
                    break;
                case ItemMaker.Type.ArmorMaker:
                    this.updateArmorMakerDisplay();
                    break;
                case ItemMaker.Type.PotionMaker:
                    this.updatePotionMakerDisplay();
                    break;
            }
        }
    }

    /// <summary>
    /// Hides weapon-maker parts the level has not reached: below 5 the meter, below 4 the chimney,
    /// below 3 the tube and fan, below 2 the chain. Example: level 3 hides meter and chimney. This
    /// method only calls SetActive(false).
    /// </summary>
    private void updateWeaponMakerDisplay()
    {
        int level = this.weaponMaker.dataobj.level;
        
        GameObject chain = this.weaponMaker.transform.Find("chain").gameObject;
        GameObject tube = this.weaponMaker.transform.Find("tube").gameObject;
        GameObject fan = this.weaponMaker.transform.Find("fan").gameObject;
        GameObject chimney = this.weaponMaker.transform.Find("chimney").gameObject;
        GameObject meter = this.weaponMaker.transform.Find("meter").gameObject;

        int minOrder = Utils.getSortingOrder(this.weaponMaker);
        // The chain draws two orders above the maker body.
        Utils.setSortingOrder(chain, minOrder + 2);

        if (level < 5)
        {
            meter.SetActive(false);
        }
        if (level < 4)
        {
            chimney.SetActive(false);
        }
        if (level < 3)
        {
            tube.SetActive(false);
            fan.SetActive(false);
        }
        if (level < 2)
        {
            chain.SetActive(false);
        }
    }

    /// <summary>
    /// Same pattern for the armour maker: below 5 the finished piece, below 4 the board, below 3
    /// the second tools, below 2 the first tools are hidden. The finished piece is placed one order
    /// below the weapon maker's sorting order.
    /// </summary>
    private void updateArmorMakerDisplay()
    {
        int level = this.armorMaker.dataobj.level;
        
        GameObject tool1 = this.armorMaker.transform.Find("tools 1").gameObject;
        GameObject tool2 = this.armorMaker.transform.Find("tools 2").gameObject;
        GameObject board = this.armorMaker.transform.Find("board").gameObject;
        GameObject finished = this.armorMaker.transform.Find("finished").gameObject;
        
        int minOrder = Utils.getSortingOrder(this.weaponMaker);
        Utils.setSortingOrder(finished, minOrder - 1);

        if (level < 5)
        {
            finished.SetActive(false);
        }
        if (level < 4)
        {
            board.SetActive(false);
        }
        if (level < 3)
        {
            tool2.SetActive(false);
        }
        if (level < 2)
        {
            tool1.SetActive(false);
        }
    }

    /// <summary>
    /// Same pattern for the potion maker: below 5 the book, below 4 the second cupboard, below 3
    /// the first cupboard, below 2 the bowl; burner and bowl draw two orders above the body.
    /// </summary>
    private void updatePotionMakerDisplay()
    {
        int level = this.potionMaker.dataobj.level;
        
        GameObject burner = this.potionMaker.transform.Find("burner").gameObject;
        GameObject cupboard1 = this.potionMaker.transform.Find("cupboard 1").gameObject;
        GameObject cupboard2 = this.potionMaker.transform.Find("cupboard 2").gameObject;
        GameObject bowl = this.potionMaker.transform.Find("bowl").gameObject;
        GameObject book = this.potionMaker.transform.Find("book").gameObject;
        
        int minOrder = Utils.getSortingOrder(this.potionMaker);
        Utils.setSortingOrder(burner, minOrder + 2);
        Utils.setSortingOrder(bowl, minOrder + 2);

        if (level < 5)
        {
            book.SetActive(false);
        }
        if (level < 4)
        {
            cupboard2.SetActive(false);
        }
        if (level < 3)
        {
            cupboard1.SetActive(false);
        }
        if (level < 2)
        {
            bowl.SetActive(false);
        }
    }

    /// <summary>
    /// Routes clicks on a maker to onClickMaker.
    /// </summary>
    private void initMaker(ItemMakerSprite maker)
    {
        MyObject myobj = maker.GetComponent<MyObject>();
        myobj.onClickCB = this.onClickMaker;
    }

    /// <summary>
    /// Click handler for customers and the player. While paused it serves the thief and richman
    /// tutorials or opens monster info; while running it answers a waiting customer, catches a
    /// thief in the act, or sends the player to talk.
    /// </summary>
    private void onMonsterClicked(MyObject myobj)
    {
        MonsterSprite ms = myobj as MonsterSprite;
        if (ms == null) return;

        if (this.bPaused)
        {
            // During the thief tutorial only a stealing customer with its icon counts; other
            // clicks do nothing.
            if (this.tutorial.isThiefTutorial())
            {
                if (ms.isStealing() && ms.isThiefIconExist())
                {
                    this.showTutorial(1004);
                    ms.catchedStealing();
                }
            }
            else if (this.tutorial.isRichmanTutorial())
            {
                if (ms.dataobj.isRichman())
                {
                    this.showTutorial(1102);
                    this.player.moveToTalk(ms);
                }
            }
            else
            {
                this.selectedMonster = ms;
                this.showMonsterInfo(ms.dataobj);
            }
        }
        else
        {
            // A waiting customer is answered only when the player can act; otherwise the click
            // falls through to the next checks.
            if (ms.isWaitingResponse() && this.player.isActionable)
            {
                ms.onResponse();
            }
            else if (ms.isStealing())
            {
                // Catching a thief adds to the lifetime count, which can make an achievement
                // ready, so the cup halo is refreshed.
                ms.catchedStealing();
                
                GameData.instance.increaseTotalCatchedThieves();
                this.updatePrizeCupDisplay();
            }
            else
            {
                this.player.moveToTalk(ms);
            }
        }
    }

    public void showMonsterHandbookDlg(Monster m)
    {
        this.monsterHandbookDlg.show(m, this);
    }

    public void hideMonsterHandbookDlg()
    {
        this.monsterHandbookDlg.hide(MyDialog.AnimationMode.Unknow);
    }

    /// <summary>
    /// Both callbacks are needed for a sprite to be removable and clickable through this scene.
    /// </summary>
    private void assignMonsterWithCallbacks(MonsterSprite ms)
    {
        ms.onRemoveCB = this.removeMonster;
        ms.onClickCB = this.onMonsterClicked;
    }

    /// <summary>
    /// Returns the order chosen by MyObject.initSortingOrder with the offset applied, or -1 when
    /// the object has no MyObject component.
    /// </summary>
    private int initSortingOrder(GameObject gobj, int offset = 0)
    {
        MyObject myobj = gobj.GetComponent<MyObject>();
        if (myobj != null)
        {
            return myobj.initSortingOrder(offset);
        }
        else
        {
            Utils.log("cannot find MyObject component");
        }
        return -1;
    }

    /// <summary>
    /// Gives every stored customer its money and potion decay for the time away, then recreates the
    /// sprites listed in TempData and moves them to their saved positions.
    /// </summary>
    private void initMonsters()
    {
        // get the monster data in shop
        List<Monster> customers = GameData.instance.getCustomers();
        foreach (Monster m in customers)
        {
            m.generateMoney(); // for reward mechanism
            m.checkPotionsDecayed();
        }

        // restore the positions from cache
        List<Monster> presentedMonsters = TempData.instance.presentedMonsters;
        
        foreach (Monster data in presentedMonsters)
        {
            // tmpMoney is read before generateMonster and written back after, so any change made
            // during generateMonster and prepareForInShop is undone for restored customers.
            int tmp = data.tmpMoney;
            MonsterSprite ms = this.generateMonster(data);
            if (ms != null)
            {
                ms.loadPositionInShop();
                data.tmpMoney = tmp;
            }
        }
    }

    /// <summary>
    /// Redraws the item display of every placed rack.
    /// </summary>
    private void showItems()
    {
        // for items on racks
        foreach (EquipmentSprite eqs in this.equipments)
        {
            RackSprite rs = eqs.GetComponent<RackSprite>();
            if (rs != null)
            {
                rs.updateDisplay();
            }
        }
    }

    /// <summary>
    /// Redraws only the rack holding the item; items not on a rack are ignored.
    /// </summary>
    public void updateRackByItem(Item item)
    {
        if (item != null && item.rack != null)
        {
            RackSprite rs = this.findRackSpriteByData(item.rack);
            if (rs != null)
            {
                rs.updateDisplay();
            }
        }
    }

    /// <summary>
    /// Drop handler for dragged equipment; returns whether the drop was accepted. A drop on the
    /// stash puts a placed piece away, and a drop on the grid succeeds only when exactly its
    /// required cells are claimed. Any other spot fails. Error cells are cleared and stash
    /// scrolling re-enabled in every case.
    /// </summary>
    private bool onPutEquipment(EquipmentSprite eqs)
    {
        // check whether the equipment to be moved is the operating one
        if (this.player.getOperatingEquipment() == eqs)
        {
            // Equipment the player is operating cannot be moved.
            this.alert("S_ALERT_EQUIPMENT_IS_OPERATING");
            return false;
        }

        Equipment data = eqs.dataobj;
        bool bSuccess = false;

        // The test point is the bottom-centre, raised 0.1 so an edge-aligned drop counts as
        // inside.
        Vector2 btmPos = eqs.getCenterBottomPos();
        btmPos.y += 0.1f; // a little tricky
        
        Transform tf = null;

        // check whether the equipment is put on the area of shop or stash
        tf = this.stashArea.transform.Find("Background");
        // Stash drop: already-stashed equipment just re-lays the strip; a placed piece is stopped,
        // emptied and turned back into stash data.
        if (Utils.isPosInsideArea(btmPos, tf.gameObject))
        {
            // hide the crafting panel if there is
            if (data.bStashed)
            {
                this.showStashEquipments();
                bSuccess = true;
            }
            else
            {
                // check whether it stops operating
                if (data.type == Equipment.Type.Decomposer || data.type == Equipment.Type.Transformer)
                {
                    // Decomposers and transformers stop running before being stashed.
                    eqs.stopOperating();
                }
                else if (data.isRack())
                {
                    Rack rack = (Rack) data;
                    List<Item> items = rack.getItems();
                    float delay = 0f;
                    foreach (Item it in items)
                    {
                        // Rack items are dropped on the floor 0.1 s apart, so three items land at
                        // 0, 0.1 and 0.2 s.
                        this.dropItem(it, eqs.getOrgPos(), Vector2.zero, delay);
                        delay += 0.1f;
                    }
                }

                // The crafting panel is keyed by the equipment's guid.
                this.hideCraftingItemPanel(data.guid);

                data.bStashed = true;
                // Temporary state is cleared before the data is stored as stashed.
                data.reset(); // clear all tempData for archiving
                this.equipments.Remove(eqs);
                Destroy(eqs.gameObject);
                // Moving the data to the tail of the list puts it at the end of the strip drawn
                // next.
                GameData.instance.moveEquipmentToTail(data);
                this.showStashEquipments();
                bSuccess = true;
            }
        }
        // check whether the equipment is put on grid area
        else if (Utils.isPosInsideArea(btmPos, this.gridArea))
        {
            // Counts the cells that checkGrids claimed for this equipment during the drag.
            List<Grid> occupiedGrids = new List<Grid>();

            foreach (Grid g in grids)
            {
                if (g.occupiedEQ == eqs)
                {
                    occupiedGrids.Add(g);
                }
            }

            int requireOccupiedCount = eqs.dataobj.getOccupiedCount();
            // A conflicting cell goes to errorGrids instead of being claimed, so a 2x2 piece
            // overlapping one busy cell has 3 of 4 and fails.
            bSuccess = (requireOccupiedCount > 0 && requireOccupiedCount == occupiedGrids.Count);
            
            if (bSuccess)
            {
                // let the pos near to the middle of occupied gird
                Vector2 midPos = Vector2.zero;
                // occupiedGrids keeps grids order, which starts at row 0, so element 0 lies in the
                // lowest claimed row.
                Grid minGrid = occupiedGrids[0];
                
                int ct = 0;
                // Only cells in that lowest row are averaged; e.g. columns at x 1.0 and 1.5 give a
                // base x of 1.25 at that row's y.
                foreach (Grid g in occupiedGrids)
                {
                    if (g.row == minGrid.row)
                    {
                        midPos.x += g.transform.position.x;
                        midPos.y += g.transform.position.y;
                        ct++;
                    }
                }
                midPos.x /= ct;
                midPos.y /= ct;
                eqs.setBasePosition(midPos);

                // Marks the rows just below and just above the piece as its edge cells.
                this.checkEdgeGrids(eqs);
                
                // A piece dragged out of the stash moves to the object layer and from the stash
                // list to the placed list.
                if (data.bStashed)
                {
                    data.bStashed = false;
                    eqs.transform.SetParent(this.objectLayer);
                    this.stashEquipments.Remove(eqs);
                    this.equipments.Add(eqs);
                    this.showStashEquipments();
                }
            }
        }
        else
        {
            // Drops outside both areas fail and only log the required cell count.
            int reqOccupyCount = eqs.dataobj.getOccupiedCount();
            this.log("equipment occuped count: " + reqOccupyCount);
        }

        // Runs for every outcome so no red cells linger after the drop.
        this.clearErrorGrids();

        GameObject displayArea = this.stashArea.transform.Find("Display Panel").gameObject;
        Scrollable sc = displayArea.GetComponent<Scrollable>();
        if (sc != null)
            sc.enable();

        // In the tutorial, having both a weapon rack and a checkout counter placed moves on to
        // state 21.
        if (this.bTutorialEnabled)
        {
            bool hasWeaponRack = false;
            bool hasCheckoutCounter = false;
            
            foreach (EquipmentSprite eqs2 in this.equipments)
            {
                if (eqs2.dataobj.type == Equipment.Type.WeaponRack)
                    hasWeaponRack = true;
                else if (eqs2.dataobj.type == Equipment.Type.CheckoutCounter)
                    hasCheckoutCounter = true;
            }
            if (hasWeaponRack && hasCheckoutCounter)
            {
                this.clearIndicators();
                this.showTutorial(21);
            }
        }

        return bSuccess;
    }

    /// <summary>
    /// Rebuilds the sprites of placed equipment from GameData; existing sprites are destroyed
    /// first. Every rack's items are made visible, stashed ones included, but only non-stashed
    /// equipment gets a sprite.
    /// </summary>
    private void showEquipments()
    {
        if (this.equipments != null)
        {
            foreach (EquipmentSprite eqs in this.equipments)
            {
                Destroy(eqs.gameObject);
            }
            this.equipments.Clear();
        }
        
        List<Equipment> shopEquipments = GameData.instance.getEquipments();
        
        foreach (Equipment data in shopEquipments)
        {
            if (data.isRack())
            {
                Rack rack = (Rack) data;
                rack.makeAllItemsAppeared();
            }

            if (!data.bStashed)
            {
                // Racks get a RackSprite so their items can be displayed.
                EquipmentSprite eqs = data.isRack() ? RackSprite.getInstance((Rack) data) : EquipmentSprite.getInstance(data);
                if (eqs != null)
                {
                    eqs.transform.SetParent(this.objectLayer);
                    eqs.initPosition();
                    eqs.initSortingOrder();
                    eqs.onPutCB = this.onPutEquipment;
                    eqs.gameScene = this;
                    eqs.updateDisplay();
                    this.equipments.Add(eqs);
                }
                else
                {
                    this.logError("eqs is null!");
                }
            }
        }
    }

    /// <summary>
    /// Redraws the stash strip from GameData: old sprites are destroyed, the scroll callback wired,
    /// the offset optionally reset, and the panel moved to the scroller's current offset before
    /// each stashed piece is appended.
    /// </summary>
    private void showStashEquipments(bool bResetOffset = false)
    {
        this.hideStashEquipments();
        
        GameObject displayArea = this.stashArea.transform.Find("Display Panel").gameObject;

        Scrollable sc = displayArea.GetComponent<Scrollable>();
        sc.onShift = this.onShiftStashArea;
        if (bResetOffset)
            sc.resetOverallDiffPos();

        // The width is rebuilt from zero, since each showNextStashEquipment call adds to it.
        this.totalStashEquipmentWidth = 0f;
        float xPos2 = sc.getOverallDiffPos().x;
        Vector3 displayLocPos = displayArea.transform.localPosition;
        displayLocPos.x = xPos2;
        displayArea.transform.localPosition = displayLocPos;
        
        List<Equipment> stashList = GameData.instance.getStashEquipments();

        foreach (Equipment data in stashList)
        {
            // show up the equipments in stash
            this.showNextStashEquipment(data);
        }
    }

    /// <summary>
    /// Appends one stashed piece to the right end of the strip. Its x is left edge + half its width
    /// + 0.1 + width so far. Example with a 16-wide panel at x 0: first 2-wide piece at -6.9, total
    /// 2.2; second at -4.7. Pieces outside world x -9..9 are deactivated. With null, only the
    /// scroller is reset and shifted by zero.
    /// </summary>
    private void showNextStashEquipment(Equipment eq)
    {
        GameObject displayArea = this.stashArea.transform.Find("Display Panel").gameObject;

        if (eq != null)
        {
            Vector2 boundarySize = Utils.getBoundarySize(displayArea);
            float padding = 0.1f;

            EquipmentSprite egs = null;

            if (eq.isRack())
            {
                egs = RackSprite.getInstance((Rack) eq);
            }
            else
            {
                egs = EquipmentSprite.getInstance(eq);
            }

            egs.transform.SetParent(displayArea.transform);
            egs.onPutCB = this.onPutEquipment;
            egs.gameScene = this;
            egs.makeDraggable();

            Vector2 itemBdSize = Utils.getBoundarySize(egs);
            float xPos = displayArea.transform.position.x - boundarySize.x / 2f + itemBdSize.x / 2f + padding + this.totalStashEquipmentWidth;
            float yPos = displayArea.transform.position.y - boundarySize.y / 2f + itemBdSize.y / 2f + 0.15f;
            egs.transform.position = new Vector2(xPos, yPos);
            // Each piece adds its width plus 0.1 padding on both sides.
            this.totalStashEquipmentWidth += itemBdSize.x + (padding * 2f);

            bool isShow = (xPos > -9f && xPos < 9f);
            egs.gameObject.SetActive(isShow);
            
            // Pieces draw one order above the panel and their children two above.
            int minOrder = Utils.getSortingOrder(displayArea);
            Utils.setSortingOrder(egs, minOrder + 1);
            foreach (Transform child in egs.transform)
                Utils.setSortingOrder(child.gameObject, minOrder + 2);
            
            // The scroller range is updated to the new total after each piece.
            this.stashEquipments.Add(egs);
            Scrollable sc = displayArea.GetComponent<Scrollable>();
            sc.reset(this.totalStashEquipmentWidth);
        }
        else
        {
            Scrollable sc = displayArea.GetComponent<Scrollable>();
            sc.reset(this.totalStashEquipmentWidth);
            sc.shift(Vector2.zero, false);
        }
    }

    /// <summary>
    /// Scroll callback: re-checks every stashed sprite against the visible x range -9..9.
    /// </summary>
    private void onShiftStashArea(Vector2 distance)
    {
        foreach (EquipmentSprite egs in this.stashEquipments)
        {
            Vector3 v = egs.transform.position;
            float xPos = v.x;
            bool isShow = (xPos > -9f && xPos < 9f);
            egs.gameObject.SetActive(isShow);
        }
    }

    /// <summary>
    /// Destroys the stash sprites; their data stays in GameData.
    /// </summary>
    private void hideStashEquipments()
    {
        foreach (EquipmentSprite eqs in this.stashEquipments)
        {
            Destroy(eqs.gameObject);
        }
        this.stashEquipments.Clear();
    }

    /// <summary>
    /// Returns null when index is at or past the end of the list.
    /// </summary>
    public EquipmentSprite getStashEquipment(int index)
    {
        if (this.stashEquipments.Count > index)
            return this.stashEquipments[index];
        return null;
    }

    /// <summary>
    /// Returns the first placed sprite of that type in list order, or null.
    /// </summary>
    public EquipmentSprite getTargetEquipmentSprite(Equipment.Type eqType)
    {
        List<EquipmentSprite> targets = this.getEquipmentSprites(eqType);
        if (targets != null && targets.Count > 0)
        {
            return targets[0];
        }
        return null;
    }

    /// <summary>
    /// Type Unknown matches every type; with bAvailable only sprites with no occupying monster are
    /// returned.
    /// </summary>
    public List<EquipmentSprite> getEquipmentSprites(Equipment.Type aType = Equipment.Type.Unknown, bool bAvailable = false)
    {
        List<EquipmentSprite> curr = new List<EquipmentSprite>();

        foreach (EquipmentSprite eqs in this.equipments)
        {
            if (aType == Equipment.Type.Unknown || (aType != Equipment.Type.Unknown && aType == eqs.dataobj.type))
            {
                if (!bAvailable || (bAvailable && eqs.occupiedMonster == null))
                {
                    curr.Add(eqs);
                }
            }
        }

        return curr;
    }

    /// <summary>
    /// Returns the rack sprites that accept the kind; a rack whose acceptable kind is Unknown
    /// matches any kind, and with bCheckCapable only racks with enough capacity are returned.
    /// </summary>
    public List<RackSprite> getRacks(Item.Kind targetKind = Item.Kind.Unknown, bool bCheckCapable = false)
    {
        List<RackSprite> curr = new List<RackSprite>();
        
        foreach (EquipmentSprite eqs in this.equipments)
        {
            RackSprite rs = eqs.GetComponent<RackSprite>();
            if (rs != null)
            {
                if (targetKind == Item.Kind.Unknown || rs.getAcceptableItemKind() == Item.Kind.Unknown || rs.getAcceptableItemKind() == targetKind)
                {
                    if (!bCheckCapable || bCheckCapable && rs.isCapacityEnough())
                    {
                        curr.Add(rs);
                    }
                }
            }
        }
        
        return curr;
    }

    /// <summary>
    /// Picks one of the matching racks at random, or null if none match.
    /// </summary>
    public RackSprite getARandomRack(Item.Kind targetKind = Item.Kind.Unknown, bool bCheckCapable = false)
    {
        List<RackSprite> racks = this.getRacks(targetKind, bCheckCapable);
        if (racks.Count > 0)
        {
            int randomIndex = Utils.randomInt(racks.Count);
            return racks[randomIndex];
        }
        return null;
    }

    /// <summary>
    /// Random placed checkout counter, or null.
    /// </summary>
    public EquipmentSprite getACheckoutCounter()
    {
        List<EquipmentSprite> counters = this.getEquipmentSprites(Equipment.Type.CheckoutCounter);
        if (counters.Count > 0)
        {
            int randomIndex = Utils.randomInt(counters.Count);
            return counters[randomIndex];
        }
        return null;
    }

    /// <summary>
    /// Random placed transformer, or null.
    /// </summary>
    public EquipmentSprite getATransformer()
    {
        List<EquipmentSprite> counters = this.getEquipmentSprites(Equipment.Type.Transformer);
        if (counters.Count > 0)
        {
            int randomIndex = Utils.randomInt(counters.Count);
            return counters[randomIndex];
        }
        return null;
    }

    /// <summary>
    /// Returns the cells inside the rectangle starting at the given row and column; parts outside
    /// the 12 by 17 grid are left out, so start row 12 returns nothing.
    /// </summary>
    private List<Grid> getGrids(int startRow, int startCol, int rowCount, int colCount)
    {
        List<Grid> adjacentGrids = new List<Grid>();
        foreach (Grid g in grids)
        {
            int rowDiff = g.row - startRow;
            int colDiff = g.col - startCol;
            if (rowDiff >= 0 && colDiff >= 0 && rowDiff < rowCount && colDiff < colCount)
            {
                adjacentGrids.Add(g);
            }
        }
        return adjacentGrids;
    }

    /// <summary>
    /// Returns the first cell in grids order whose collider touches the equipment, so the lowest
    /// row, leftmost column wins; null if none touch.
    /// </summary>
    public Grid getFirstGrid(EquipmentSprite eqs)
    {
        foreach (Grid g in grids)
        {
            if (Utils.isCollidersIntersected(g.gameObject, eqs.gameObject))
            {
                return g;
            }
        }
        return null;
        
    }

    /// <summary>
    /// Re-marks cells for a dragged piece: its old claims are released, free cells lose the edge
    /// flag, then the rectangle starting at the first touching cell is claimed. Cells already held
    /// by other equipment are flagged as errors.
    /// </summary>
    public void checkGrids(EquipmentSprite eqs)
    {
        if (eqs == null) return;
        
        // Old error marks are cleared before new ones are computed.
        this.clearErrorGrids();

        Grid firstGrid = null;
        foreach (Grid g in grids)
        {
            // clear grid first
            if (g.occupiedEQ == eqs)
                g.occupiedEQ = null;
            // Each cell can reference two pieces; both slots are released if they point to this
            // one.
            if (g.occupiedEQ2 == eqs)
                g.occupiedEQ2 = null;

            if (!g.isOccupied())
                g.bEdge = false;
            
            g.initColor();

            // Only the first touching cell in grids order anchors the rectangle.
            if (firstGrid == null && Utils.isCollidersIntersected(g.gameObject, eqs.gameObject))
            {
                firstGrid = g;
            }
        }

        if (firstGrid != null)
        {
            // The vector holds columns in x and rows in y.
            Vector2 sz = eqs.dataobj.getOccupiedRowCol();
            int reqOccupiedRows = (int) sz.y;
            int reqOccupiedCols = (int) sz.x;
            List<Grid> adjacentGrids = this.getGrids(firstGrid.row, firstGrid.col, reqOccupiedRows, reqOccupiedCols);
            
            foreach (Grid g in adjacentGrids)
            {
                // A cell held by other equipment turns red and is recorded instead of being
                // claimed.
                if (!g.isOccupied(eqs))
                {
                    g.setAsOccupied(eqs);
                }
                else
                {
                    g.bError = true;
                    g.initColor();
                    this.errorGrids.Add(g);
                }
            }
        }
    }

    /// <summary>
    /// Marks the row just below and the row just above the piece, across its width, as edge cells.
    /// Example: a 2-row, 3-column piece anchored at row 4, column 6 marks row 3 and row 6, columns
    /// 6 to 8.
    /// </summary>
    public void checkEdgeGrids(EquipmentSprite eqs)
    {
        Grid firstGrid = this.getFirstGrid(eqs);
        if (firstGrid != null)
        {
            Vector2 sz = eqs.dataobj.getOccupiedRowCol();
            int reqOccupiedRows = (int) sz.y;
            int reqOccupiedCols = (int) sz.x;
            // Both edge rows use getGrids, so rows outside the grid contribute no cells.
            List<Grid> edgeGrids = this.getGrids(firstGrid.row - 1, firstGrid.col, 1, reqOccupiedCols);
            List<Grid> edgeGrids2 = this.getGrids(firstGrid.row + reqOccupiedRows, firstGrid.col, 1, reqOccupiedCols);

            edgeGrids2.AddRange(edgeGrids);
            
            foreach (Grid g in edgeGrids2)
            {
                // The piece is stored in the first free slot of the two; a cell with both slots
                // full is left unchanged.
                if (g.occupiedEQ == null || g.occupiedEQ2 == null)
                {
                    if (g.occupiedEQ == null)
                    {
                        g.occupiedEQ = eqs;
                    }
                    else if (g.occupiedEQ2 == null)
                    {
                        g.occupiedEQ2 = eqs;
                    }

                    g.bEdge = true;
                    g.initColor();
                }
            }
        }
    }

    /// <summary>
    /// Clears error flags, restores colours and empties the list.
    /// </summary>
    public void clearErrorGrids()
    {
        foreach (Grid g in this.errorGrids)
        {
            g.bError = false;
            g.initColor();
        }
        this.errorGrids.Clear();
    }

    /// <summary>
    /// Destroys every crafting panel; edit mode calls this when it opens.
    /// </summary>
    public void clearAllCraftingItemPanels()
    {
        foreach (GameObject gObj in this.craftingItemPanelList)
        {
            GameObject.Destroy(gObj);
        }
        this.craftingItemPanelList.Clear();
    }

    /// <summary>
    /// Finds a panel by refId through String.CompareTo on custStr; null if none matches.
    /// </summary>
    public GameObject getCraftingItemPanel(String refId)
    {
        foreach (GameObject gObj in this.craftingItemPanelList)
        {
            MyObject myobj = gObj.GetComponent<MyObject>();
            if (myobj.custStr.CompareTo(refId) == 0)
            {
                return gObj;
            }
        }
        return null;
    }

    /// <summary>
    /// Shows or reuses the crafting panel for refId. It is moved to the object layer with the
    /// item's sprite, position and scale. With a reference object the panel sits at its order +2
    /// and the sprite at +3 (order 10 gives 12 and 13). Without one, the panel's own
    /// initSortingOrder is used and the sprite goes one above.
    /// </summary>
    public GameObject showCraftingItemPanel(Item it, Vector2 pos, String refId, Const.CraftingItemType cType, GameObject refObj = null)
    {
        // Reusing an existing panel keeps a single panel per refId.
        GameObject panel = this.getCraftingItemPanel(refId);
        if (panel == null)
        {
            panel = GameObject.Instantiate(this.craftingItemPanel);
            this.craftingItemPanelList.Add(panel);
        }

        panel.transform.SetParent(this.objectLayer);
        panel.SetActive(true);
        Transform ptf = panel.transform;

        // custValue stores the crafting type as an int.
        MyObject panelObj = panel.GetComponent<MyObject>();
        panelObj.custStr = refId;
        panelObj.custValue = (int) cType;

        Sprite sprite = it.getSprite();
        // hardcode
        GameObject spriteObj = panel.transform.Find("Item Sprite").gameObject;
        Utils.changeSprite(spriteObj, sprite);
        // The whole panel takes the item's display scale.
        float scale = it.getDisplayScale();
        ptf.position = pos;
        ptf.localScale = new Vector2(scale, scale);

        if (refObj != null)
        {
            int minOrder = 0;
            MyObject refMyObj = refObj.GetComponent<MyObject>();
            if (refMyObj != null)
            {
                // the order is defined in inspector
                minOrder = refMyObj.getSortingOrder() + 1;
            }
            else
            {
                // Without a MyObject the renderer's own sorting order is used.
                minOrder = Utils.getSortingOrder(refObj) + 1;
            }
            Utils.setSortingOrder(panel, minOrder + 1);
            Utils.setSortingOrder(spriteObj, minOrder + 2);
        }
        else
        {
            int minOrder = panelObj.initSortingOrder();
            Utils.setSortingOrder(spriteObj, minOrder + 1);
        }

        return panel;
    }

    /// <summary>
    /// Sets the mask height to the fraction, so 0.5 reveals the lower half of the item; returns the
    /// panel, or null if none has this refId.
    /// </summary>
    public GameObject updateCraftingItemPanelWithPercent(String refId, float percent)
    {
        GameObject panel = this.getCraftingItemPanel(refId);
        if (panel != null)
        {
            SpriteMask smask = panel.GetComponent<SpriteMask>();
            if (smask != null)
            {
                smask.size = new Vector2(1f, percent);
                smask.updateSprites();
            }
            else
            {
                Utils.logWarning("cannot find SpriteMask component!!");
            }
        }
        else
        {
            this.logWarning("cannot get crafting item panel.");
        }

        return panel;
    }

    /// <summary>
    /// Removes and destroys the panel for refId; returns false if there was none.
    /// </summary>
    public bool hideCraftingItemPanel(String refId)
    {
        GameObject panel = this.getCraftingItemPanel(refId);
        if (panel != null)
        {
            this.craftingItemPanelList.Remove(panel);
            GameObject.Destroy(panel);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Flying crafted-item effect: the clone fades in over 0.3 s, waits 1 s, then scales and moves
    /// to endPos over 0.5 s. On arrival it fades out over 0.5 s and is destroyed. The callback runs
    /// on arrival, before the fade ends. Epic items use the animated halo.
    /// </summary>
    public GameObject showFlyingCraftedItem(Sprite sprite, bool bEpic, Vector2 startPos, Vector2 endPos, float startScale, float endScale, Utils.MyCallback callback = null)
    {
        GameObject gobj = GameObject.Instantiate(this.finishedItemPanel);
        gobj.transform.SetParent(this.objectLayer);
        gobj.SetActive(true);
        Transform t = gobj.transform;

        t.localScale = new Vector2(startScale, startScale);
        t.position = startPos;

        // Epic items replace the panel sprite and animator with the large halo.
        if (bEpic)
        {
            Sprite sp_halo = Utils.getSpriteFromSheet("halo_big_1", "anim_atlas");
            Utils.changeSprite(gobj, sp_halo);
            Utils.changeAnimator(gobj, "halo_big-anim");
        }

        GameObject spriteObj = gobj.transform.Find("Item Sprite").gameObject;
        Utils.changeSprite(spriteObj, sprite);

        // Both objects start invisible so the fade-in starts from zero.
        Utils.setOpacity(spriteObj, 0f);
        Utils.setOpacity(gobj, 0f);
        Fade.In(spriteObj, 0.3f);
        Fade.In(gobj, 0.3f);

        Utils.delayProcess(1f, delegate ()
            {
                float time = 0.5f;
                t.DOScale(new Vector2(endScale, endScale), time);
                t.DOMove(endPos, time).OnComplete(delegate ()
                    {
                        Fade.Out(spriteObj, time);
                        Fade.Out(gobj, time, delegate ()
                            {
                                GameObject.Destroy(gobj);
                            });
                        if (callback != null)
                        {
                            callback();
                        }
                    });
            });

        gobj.SetActive(true);
        
        return gobj;
    }

    /// <summary>
    /// Settles an enchant. The owning customer must afford the cost and the player must hold the
    /// required material. On success the attribute is added, the owner re-fed, material taken from
    /// the player and price moved from the customer's money and tmpMoney to the player. Experience,
    /// flying effects, equipment income and stats follow. The customer's sprite is told the result
    /// either way.
    /// </summary>
    public bool onFinishEnchatingItem(Item item, EquipmentSprite operatingEqs, ItemAttr.Type attrType)
    {
        this.log("onFinishEnchatingItem... item: " + item);
        if (item == null || item.owner == null)
        {
            this.logWarning("item or owner is null!");
            SoundManager.playError();
            return false;
        }

        bool bSuccess = false;
        
        Monster m = item.owner;
        bool bPass = false;

        // Price, material type and amount all depend on the chosen attribute.
        int price = item.getEnchantCost(attrType);
        ItemMaterial.Type matType = ItemAttr.getRequiredMaterialType(attrType);
        int matNumber = item.getEnchantMaterialNumber(attrType);

        if (m.money >= price)
        {
            int haveMatNumber = GameData.instance.getMaterialNumber(matType);
            if (haveMatNumber >= matNumber)
            {
                // bingo pass!
                bPass = true;
            }
            else
            {
                this.alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
                SoundManager.playError();
            }
        }
        else
        {
            this.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
            SoundManager.playError();
        }

        if (bPass)
        {
            // enchante an item attribute
            item.feedNewAttr(attrType);
            // let other attributes of whole body can be affected by the item
            item.owner.feedAttr(1f, false);
            
            GameData.instance.decreaseMaterial(matType, matNumber);
            m.decreaseMoney(price);
            // tmpMoney is reduced together with money, since purchase checks read tmpMoney.
            m.tmpMoney -= price;
            this.increaseMoney(price);

            int exp = item.getEnchantedExp();
            this.player.increaseExp(exp);

            Vector2 pos = Vector2.zero;
            if (operatingEqs != null)
                pos = operatingEqs.transform.position;

            List<ItemMaterial.Type> mats = new List<ItemMaterial.Type>();
            mats.Add(matType);

            // Materials fly from the equipment and the money label appears 0.5 above; with no
            // equipment both start at the origin.
            this.showFlyingMaterials(mats, pos, 0.5f);
            pos.y += 0.5f;
            this.showFlyingGainedMoney(price, pos);

            SoundManager.play("upgrade_item", 0f, false);

            if (operatingEqs != null)
            {
                operatingEqs.dataobj.income += price;
            }

            GameData.instance.increaseTotalEnchantCount();
            GameData.instance.increaseTotalEarnedMoney(price);
            this.updatePrizeCupDisplay();

            bSuccess = true;
        }

        // The sprite is notified on failure too, so the customer stops waiting.
        MonsterSprite ms = this.findMonsterSpriteByData(m);
        if (ms != null)
        {
            ms.notifyEquipmentActionDone(bSuccess);
        }

        return bSuccess;
    }

    /// <summary>
    /// Settles a repair. Plain repair needs the customer to afford the repair cost; the
    /// max-durability repair also needs the player to afford the extra cost and hold the required
    /// gems. The customer pays in both cases, experience and attribute refresh follow, and the
    /// sprite is told the result. All three arguments are required.
    /// </summary>
    public bool onFinishRepairingItem(Item item, EquipmentSprite operatingEqs, bool bIncrMaxDur)
    {
        this.log("onFinishRepairingItem... item: " + item);
        if (item == null || item.owner == null || operatingEqs == null)
        {
            this.logWarning("item or its owner or operatingEqs is null!");
            SoundManager.playError();
            return false;
        }

        bool bSuccess = false;
        
        Monster m = item.owner;
        bool bPass = false;

        int price = 0;
        int extraPrice = 0;

        if (bIncrMaxDur)
        {
            price = item.getAdvanceRepairCost(false);
            extraPrice = item.getAdvanceRepairCost(true);
            // The player's money and gems are checked here as well, because this repair charges
            // the player.
            if (m.money >= price && GameData.instance.playerData.money >= extraPrice && GameData.instance.getGem() >= Const.INCR_MAX_DURABILITY_REQ_GEM_NUMBER)
            {
                bPass = true;
            }
            else
            {
                this.alert("S_ALERT_PLAYER_CANNOT_AFFORD");
                SoundManager.playError();
            }
        }
        else
        {
            price = item.getRepairCost();
            if (m.money >= price)
            {
                bPass = true;
            }
            else
            {
                this.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
                SoundManager.playError();
            }
        }

        if (bPass)
        {
            m.decreaseMoney(price);
            m.tmpMoney -= price;
            
            Vector3 pos = operatingEqs.transform.position;
            pos.y += 0.5f; // a little higher

            if (bIncrMaxDur)
            {
                // Net effect on the player is price minus extraPrice: with price 100 and
                // extraPrice 30 the player gains 70, and the gems are spent.
                GameData.instance.playerData.increaseMoney(price);
                GameData.instance.playerData.decreaseMoney(extraPrice);
                GameData.instance.decreaseGem(Const.INCR_MAX_DURABILITY_REQ_GEM_NUMBER);
                this.showPlayerInfo(true);
                item.repairMaxDurability();
                SoundManager.play("cash_register", 0f, false);

                this.showFlyingLostMoney(extraPrice, pos);
                this.showFlyingGainedMoney(price, pos);
            }
            else
            {
                // Plain repair: the player gains the price through increaseMoney, and the
                // equipment's income and lifetime earnings are credited.
                this.increaseMoney(price);
                item.repair();
                operatingEqs.dataobj.income += price;
                this.showFlyingGainedMoney(price, pos);
                GameData.instance.increaseTotalEarnedMoney(price);
            }

            int exp = item.getRepairExp();
            this.player.increaseExp(exp);

            // The owner is re-fed so the repaired item's stats apply again.
            item.owner.feedAttr(1f, false);
            SoundManager.play("something_dropped", 0f, false);

            GameData.instance.increaseTotalRepairCount();
            this.updatePrizeCupDisplay();

            bSuccess = true;
        }

        MonsterSprite ms = this.findMonsterSpriteByData(m);
        if (ms != null)
        {
            ms.notifyEquipmentActionDone(bSuccess);
        }

        return bSuccess;
    }

    /// <summary>
    /// Settles an upgrade. The customer must afford the cost and the player must hold every
    /// required material; all are checked before any are taken. The player is credited with
    /// evalPrice(false) computed before the upgrade, while equipment income and lifetime earnings
    /// are credited with the customer's price.
    /// </summary>
    public bool onFinishUpgradingItem(Item item, EquipmentSprite operatingEqs)
    {
        this.log("onFinishUpgradingItem... item: " + item);
        if (item == null || item.owner == null)
        {
            this.logWarning("item or owner is null!");
            SoundManager.playError();
            return false;
        }

        bool bSuccess = false;
        bool bPass = false;

        Monster m = item.owner;
        int price = item.getUpgradeCost();

        // check whether the player has enough material
        if (m.money >= price)
        {
            // Any missing material cancels the upgrade, alerts, and stops the loop.
            bPass = true;
            Dictionary<ItemMaterial.Type, int> reqMats = item.getMaterialsForUpgrade();
            foreach (ItemMaterial.Type matType in reqMats.Keys)
            {
                int requiredMat = reqMats[matType];
                int haveMat = GameData.instance.getMaterialNumber(matType);
                if (haveMat < requiredMat)
                {
                    this.alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
                    SoundManager.playError();
                    bPass = false;
                    break;
                }
            }
        }
        else
        {
            this.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
            SoundManager.playError();
        }

        // upgrade items
        if (bPass)
        {
            // Materials are taken only after every check passed.
            Dictionary<ItemMaterial.Type, int> reqMats = item.getMaterialsForUpgrade();
            foreach (ItemMaterial.Type matType in reqMats.Keys)
            {
                int requiredMat = reqMats[matType];
                GameData.instance.decreaseMaterial(matType, requiredMat);
            }

            m.decreaseMoney(price);
            m.tmpMoney -= price;
            // The value is computed before item.upgrade runs.
            int priceIncr = item.evalPrice(false);
            this.increaseMoney(priceIncr);
            
            item.upgrade();

            int exp = item.getUpgradeExp();
            this.player.increaseExp(exp);
            
            item.owner.feedAttr(1f, false);
            Vector2 pos = Vector2.zero;
            if (operatingEqs != null)
                pos = operatingEqs.transform.position;

            List<ItemMaterial.Type> mats = new List<ItemMaterial.Type>();
            // The flying icons show the item's own materials.
            Dictionary<ItemMaterial.Type, int> matDict = item.getMaterials();

            foreach (ItemMaterial.Type type in matDict.Keys)
                mats.Add(type);

            this.showFlyingMaterials(mats, pos, 0.5f);
            pos.y += 0.5f;
            this.showFlyingGainedMoney(priceIncr, pos);

            // Income records the customer's price, not the player's credit.
            if (operatingEqs != null)
            {
                operatingEqs.dataobj.income += price;
            }

            SoundManager.play("something_dropped", 0f, false);

            GameData.instance.increaseTotalUpgradeCount();
            GameData.instance.increaseTotalEarnedMoney(price);
            this.updatePrizeCupDisplay();

            bSuccess = true;
        }

        MonsterSprite ms = this.findMonsterSpriteByData(m);
        if (ms != null)
        {
            ms.notifyEquipmentActionDone(bSuccess);
        }
        
        return bSuccess;
    }

    /// <summary>
    /// Finishes one crafted item. With room on a capable rack or in the stash, resources are
    /// consumed and a new item is made from the prototype. It goes to the rack, or to the stash if
    /// no rack fits, with experience, a comprehend roll, sounds and a flying sprite. Then the
    /// repeat counter in TempData queues the next build, whether or not this one succeeded.
    /// </summary>
    public void onFinishBuildingItem(Item refItem, bool bPlaySound = true)
    {
        if (this.bTutorialEnabled)
        {
            this.clearIndicators();
            this.showTutorial(29);
        }

        if (refItem != null)
        {
            // check whether there is a capable rack
            RackSprite rs = this.getARandomRack(refItem.kind, true);
            // Stash room is only a fallback; a random capable rack is preferred.
            bool bStashAble = GameData.instance.isAbleToPutStashItem();
            bool bCanPutItem = rs != null || bStashAble;
            // Resources are consumed only when there is somewhere to put the item, since && stops
            // before consumeResource otherwise.
            if (bCanPutItem && refItem.consumeResource())
            {
                this.showPlayerInfo(true);
                
                // The new item is a non-prototype copy whose quality, factors, maker, skill and
                // familiarity effects, attributes and price are decided in that order, price last.
                Item it = GameManager.getPrototypeItem(refItem);
                it.bPrototype = false;
                it.decideQuality();
                it.decideFactors();
                it.affectByItemMaker();
                it.affectByPlayerSkill();
                it.affectByFamiliarity();
                it.feedAttributes(true);
                it.evalPrice();

                switch (it.kind)
                {
                    case Item.Kind.Weapon:
                        GameData.instance.increaseTotalMadeWeapons();
                        break;
                    case Item.Kind.Armor:
                        GameData.instance.increaseTotalMadeArmors();
                        break;
                    case Item.Kind.Potion:
                        GameData.instance.increaseTotalMadePotions();
                        break;
                }

                if (rs != null)
                {
                    rs.addItem(it);
                }
                else if (bStashAble)
                {
                    GameData.instance.addStashItem(it);
                }

                int exp = it.getCraftedExp();
                this.player.increaseExp(exp);

                // A successful roll comprehends at once rather than later.
                if (this.attemptComprehendItem(it))
                {
                    this.player.comprehend(); // immediately, for tutorial mode
                }
                    
                if (it.quality == Item.Quality.Epic)
                {
                    GameData.instance.increaseTotalMadeEpicItems();
                    this.updatePrizeCupDisplay();
                }

                if (bPlaySound)
                {
                    if (it.isEpic)
                        SoundManager.play("gain_epic_item", 0f, false);
                    else
                        SoundManager.play("gain_item", 0f, false);
                }

                // The item's name floats above the player in its quality colour.
                Color color = Item.getColorByQuality(it.quality);
                Vector3 pos = player.transform.position;
                pos.y += 1f;
                this.showFlyingText(it.name, pos, 36, color, true);

                Sprite itSprite = it.getSprite();
                if (itSprite != null)
                {
                    Vector3 curPos = player.transform.position;
                    Vector2 tgtPos = Vector2.zero;

                    // The sprite flies from the matching maker to the rack, or to the depository
                    // when stashed.
                    if (rs != null)
                    {
                        tgtPos = rs.getPosition();
                    }
                    else if (bStashAble)
                    {
                        tgtPos = this.depository.transform.position;
                    }
                    
                    switch (it.kind)
                    {
                        case Item.Kind.Weapon:
                            curPos = this.weaponMaker.transform.position;
                            break;
                        case Item.Kind.Armor:
                            curPos = this.armorMaker.transform.position;
                            break;
                        case Item.Kind.Potion:
                            curPos = this.potionMaker.transform.position;
                            break;
                    }

                    float startScale = 1f;
                    float endScale = it.getDisplayScale() * 1.2f;
                    // On arrival the rack is redrawn, so the item appears when the sprite lands.
                    this.showFlyingCraftedItem(itSprite, it.isEpic, curPos, tgtPos, startScale, endScale, delegate ()
                    {
                        if (bPlaySound)
                            SoundManager.play("something_dropped", 0f, false);
                        if (rs != null)
                        {
                            rs.updateDisplay();
                        }
                    });
                }

                // Material shortage during the advance tutorial starts state 100.
                if (!Tutorial.isFinishedAdvance() && !this.isMaterialsEnough())
                    this.tutorial.start(100, 1f);
            }
            else
            {
                // With no capable rack and a full stash, nothing is consumed and a growl is shown.
                this.growl("S_GROWL_NO_CAPACITY_FOR_ITEM");
                SoundManager.playError();
            }
        }
        else
        {
            Utils.logWarning("cannot find finished item!");
        }

        // maybe there are more items to be built
        if (TempData.instance.remainBuildNumber > 0)
            TempData.instance.remainBuildNumber--;
        // Example: a counter of 3 drops to 2 and queues another build after 0.03 s; at 1 it drops
        // to 0 and building stops.
        if (TempData.instance.remainBuildNumber > 0 && TempData.instance.lastBuildingItem != null)
        {
            Utils.delayProcess(0.03f, delegate ()
            {
                this.readyToMakeItem(TempData.instance.lastBuildingItem);
            });
        }
    }

    // check whether an item's prototype can be learned
    private bool attemptComprehendItem(Item aItem)
    {
        // Raises familiarity with a prototype by chance and reports success. Familiarity of 3 or
        // more never rises here.
        if (aItem != null)
        {
            int type = Item.getType(aItem);
            int familiar = GameData.instance.getPrototypeFamiliar(aItem.kind, type, aItem.level);

            if (familiar < 3)
            {
                // Chance falls as familiarity grows: 5 at 0, 4 at 1, 3 at 2.
                int chance = 5; // need 20 making items to comprehednd
                chance -= familiar;
            
                if (Utils.chance(chance))
                {
                    GameData.instance.increasePrototypeFamiliar(aItem.kind, type, aItem.level);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Spaces the toolbar buttons evenly as 64-wide slots with equal gaps at both ends, then
    /// refreshes the badges.
    /// </summary>
    private void initTooblar()
    {
        float btnWidth = 64f;

        Vector2 boundarySize = Utils.getBoundarySize(this.toolbar);
        int childCount = this.toolbar.transform.childCount;
        // Example: 500 wide with 5 buttons gives (500 - 320) / 6 = 30, so buttons start at x 30,
        // 124, 218, 312 and 406.
        float padding = (boundarySize.x - (btnWidth * childCount)) / (childCount + 1);

        int index = 0;
        foreach (RectTransform btn in this.toolbar.transform)
        {
            float xPos = padding + (index * (btnWidth + padding));
            // Centres the 64-high button vertically: a 80-high bar gives y (64 - 80) / 2 = -8.
            float yPos = (btnWidth - boundarySize.y) / 2f;
            
            btn.SetLeftTopPosition(new Vector2(xPos, yPos));

            index++;
        }

        this.updateToolbar();
    }

    /// <summary>
    /// Badges show unspent skill points, stashed equipment count, customers marked new, and
    /// unviewed equipment types.
    /// </summary>
    public void updateToolbar()
    {
        int point = GameData.instance.getSkillPoints();
        this.updateToolbarButtonNumber(this.btnSkill, point);

        int stashCount = GameData.instance.getStashEquipments().Count;
        this.updateToolbarButtonNumber(this.btnArrange, stashCount);

        int customerCount = 0;
        List<Monster> customers = GameData.instance.getCustomers();
        foreach (Monster m in customers)
        {
            if (m.bNew)
                customerCount++;
        }
        this.updateToolbarButtonNumber(this.btnCustomer, customerCount);

        int gridCount = Equipment.getUnviewedTypeCount();
        this.updateToolbarButtonNumber(this.btnEquipment, gridCount);
    }

    /// <summary>
    /// The number panel is shown only for counts above zero.
    /// </summary>
    private void updateToolbarButtonNumber(GameObject button, int number)
    {
        GameObject numPanel = button.transform.Find("Number Panel").gameObject;
        if (number > 0)
        {
            Transform txtTf = numPanel.transform.Find("Text");
            Utils.changeText(txtTf, number.ToString());
            numPanel.SetActive(true);
        }
        else
        {
            numPanel.SetActive(false);
        }
    }

    /// <summary>
    /// True only when at least one material type is held and every held type has 10 or more; an
    /// empty table gives false. Example: counts 12 and 9 give false.
    /// </summary>
    private bool isMaterialsEnough()
    {
        Dictionary<ItemMaterial.Type, int> materials = GameData.instance.getMaterials();
        bool bResult = true;

        if (materials.Count > 0)
        {
            List<ItemMaterial.Type> keys = materials.Keys.ToList();
            foreach (ItemMaterial.Type type in keys)
            {
                int count = materials[type];
                if (count < 10)
                {
                    bResult = false;
                    break;
                }
            }
        }
        else
        {
            bResult = false;
        }

        return bResult;
    }

    /// <summary>
    /// Destroys the scene objects only; GameData's lost item list is untouched.
    /// </summary>
    private void clearLostItems()
    {
        foreach (CollectableItem cit in this.collectableItems)
        {
            if (cit != null && cit.gameObject != null)
            {
                Destroy(cit.gameObject);
            }
        }

        this.collectableItems.Clear();
    }

    /// <summary>
    /// Recreates a collectable for every lost item stored in GameData.
    /// </summary>
    private void showLostItems()
    {
        this.clearLostItems();
        
        List<Item> allItems = GameData.instance.getLostItems();
        foreach (Item it in allItems)
        {
            this.createCollectableItem(it);
        }
    }

    /// <summary>
    /// Moves an item off its rack into GameData's lost items right away; the visible collectable
    /// appears after the delay at pos and jumps by offset.
    /// </summary>
    public void dropItem(Item item, Vector2 pos, Vector2 offset, float delay = 0f)
    {
        item.rack = null;
        GameData.instance.addLostItem(item);
        Utils.delayProcess(delay, delegate ()
            {
                CollectableItem it = this.createCollectableItem(item);
                // createCollectableItem places it in a random garbage area, so this overwrites
                // that position with the drop point.
                it.transform.position = pos;
                it.jumpRandomly(offset);
                SoundManager.playJump();
            });
    }

    /// <summary>
    /// Adds scene wiring to the base collectable: weapons and armour lie tilted, and the item
    /// starts at a random point in a garbage area and is tracked in collectableItems.
    /// </summary>
    public override CollectableItem createCollectableItem(Item item)
    {
        CollectableItem it = base.createCollectableItem(item);

        if (it != null)
        {
            it.gameScene = this;

            if (item.isWeapon || item.isArmor)
            {
                // rotate 
                int angle = Utils.randomIntWithin(60, 120);
                // The tilt is 60 to 120 degrees, mirrored to negative half of the time.
                if (Utils.chance(50))
                    angle *= -1;
                it.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, angle));
            }

            int areaCount = this.garbageAreas.Length;
            int randomAreaIndex = Utils.randomInt(areaCount);
            
            // random postion within
            GameObject areaObj = this.garbageAreas[randomAreaIndex];
            Vector2 randomPos = Utils.getRandomPosWithin(areaObj);
            it.transform.position = randomPos;
            it.initSortingOrder();
            
            // Tracked so clearLostItems can destroy it and removeCollectableItem can forget it.
            this.collectableItems.Add(it);
        }

        return it;
    }

    public void removeCollectableItem(CollectableItem cit)
    {
        this.collectableItems.Remove(cit);
    }

    /// <summary>
    /// Destroys every tracked gold object still alive.
    /// </summary>
    private void clearLostGolds()
    {
        foreach (Gold g in this.lostGolds)
        {
            if (g != null && g.gameObject != null)
            {
                Destroy(g.gameObject);
            }
        }
    }

    /// <summary>
    /// Recreates a gold object for each value stored in GameData.
    /// </summary>
    private void showLostGolds()
    {
        this.clearLostGolds();
        
        List<int> values = GameData.instance.getLostGolds();
        foreach (int value in values)
        {
            this.createLostGold(value);
        }
    }

    /// <summary>
    /// Creates a gold object with the given value at a random point in a garbage area and tracks
    /// it.
    /// </summary>
    public Gold createLostGold(int value)
    {
        Gold g = Gold.getInstance(value);
        g.transform.SetParent(this.objectLayer);
        g.gameScene = this;

        // A 2 by 2 collider gives a larger click target than the sprite.
        BoxCollider2D col = g.GetComponent<BoxCollider2D>();
        col.size = new Vector2(2f, 2f);
        
        int areaCount = this.garbageAreas.Length;
        int randomAreaIndex = Utils.randomInt(areaCount);
        
        // random postion within
        GameObject areaObj = this.garbageAreas[randomAreaIndex];
        Vector2 randomPos = Utils.getRandomPosWithin(areaObj);
        g.transform.position = randomPos;
        g.initSortingOrder();
        
        this.lostGolds.Add(g);

        return g;
    }
    
    public void removeLostGold(Gold g)
    {
        this.lostGolds.Remove(g);
    }

    private void clearLostMaterials()
    {
        foreach (ItemMaterial im in this.lostMaterials)
        {
            if (im != null && im.gameObject != null)
            {
                Destroy(im.gameObject);
            }
        }
    }

    /// <summary>
    /// Recreates a material object for each type stored in GameData.
    /// </summary>
    private void showLostMaterials()
    {
        this.clearLostMaterials();
        
        List<ItemMaterial.Type> allMaterials = GameData.instance.getLostMaterials();
        foreach (ItemMaterial.Type type in allMaterials)
        {
            this.createLostMaterial(type);
        }
    }

    /// <summary>
    /// Creates a material object at a random point in a garbage area and tracks it; returns null if
    /// the instance could not be made.
    /// </summary>
    public ItemMaterial createLostMaterial(ItemMaterial.Type type)
    {
        ItemMaterial im = ItemMaterial.getInstance(type);
        if (im != null)
        {
            im.transform.SetParent(this.objectLayer);
            im.gameScene = this;
            
            int areaCount = this.garbageAreas.Length;
            int randomAreaIndex = Utils.randomInt(areaCount);
            
            // random postion within
            GameObject areaObj = this.garbageAreas[randomAreaIndex];
            Vector2 randomPos = Utils.getRandomPosWithin(areaObj);
            im.transform.position = randomPos;
            im.initSortingOrder();
            
            this.lostMaterials.Add(im);
        }

        return im;
    }

    public void removeLostMaterial(ItemMaterial im)
    {
        this.lostMaterials.Remove(im);
    }

    /// <summary>
    /// Destroys the garbage sprites and empties the list; GameData is untouched.
    /// </summary>
    private void clearGarbages()
    {
        foreach (GarbageSprite gs in this.garbages)
        {
            Destroy(gs.gameObject);
        }
        this.garbages.Clear();
    }

    /// <summary>
    /// Generates garbage for time away, then draws every stored garbage at its saved position.
    /// </summary>
    private void showGarbages()
    {
        this.clearGarbages();
        
        // generate garbages
        int elapsedSeconds = GameData.instance.getElapsedSecondsFromLastGenerateGarbageTime();
        // One garbage per full 15 minutes; 2000 s gives 2 garbages and moves the timer by 1800 s,
        // carrying the remaining 200 s.
        int needGarbageNumber = elapsedSeconds / (60 * 15);
        if (needGarbageNumber > 0)
        {
            int needSeconds = 60 * 15 * needGarbageNumber;
            GameData.instance.resetGenerateGarbageTime(needSeconds);
        }
        for (int i = 0; i < needGarbageNumber; i++)
        {
            Garbage g = this.generateGarbage();
            // If GameData refuses a garbage, the timer is reset with -1 and generation stops.
            if (!GameData.instance.addGarbage(g, false))
            {
                GameData.instance.resetGenerateGarbageTime(-1);
                Utils.log("reset garabage time as now!!!!!!!!!!!!");
                break;
            }
        }
        
        List<Garbage> allGarbages = GameData.instance.getGarbages();
        foreach (Garbage g in allGarbages)
        {
            GarbageSprite gs = GarbageSprite.getInstance(g);
            gs.transform.SetParent(this.objectLayer);
            gs.transform.position = new Vector2(g.x, g.y);
            this.garbages.Add(gs);
        }
    }

    public void removeGarbage(GarbageSprite gs)
    {
        this.garbages.Remove(gs);
    }

    // only for creating into database, you have to create the model by your self or via restoring
    private Garbage generateGarbage()
    {
        // Creates a garbage model with a random position in a garbage area; the caller stores it.
        Garbage g = Garbage.getInstance();
        if (g != null)
        {
            int areaCount = this.garbageAreas.Length;
            int randomAreaIndex = Utils.randomInt(areaCount);
            
            // random postion within
            GameObject areaObj = this.garbageAreas[randomAreaIndex];
            Vector2 randomPos = Utils.getRandomPosWithin(areaObj);
            g.x = randomPos.x;
            g.y = randomPos.y;
        }
        return g;
    }

    /// <summary>
    /// Freezes customers, the player and placed equipment, but only when the base pause succeeds.
    /// </summary>
    public override bool pause()
    {
        if (base.pause())
        {
            foreach (MonsterSprite ms in this.monsters)
            {
                ms.deactivate();
            }

            if (this.player != null)
            {
                this.player.deactivate();
            }

            foreach (EquipmentSprite eqs in this.equipments)
            {
                eqs.pause();
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Reactivates only sprites that are active and enabled, so customers hidden by edit mode stay
    /// inactive.
    /// </summary>
    public override bool resume(bool bForce = false)
    {
        if (base.resume(bForce))
        {
            foreach (MonsterSprite ms in this.monsters)
            {
                if (ms.isActiveAndEnabled)
                    ms.activate();
            }

            if (this.player != null && this.player.isActiveAndEnabled)
            {
                this.player.activate();
            }

            foreach (EquipmentSprite eqs in this.equipments)
            {
                eqs.resume();
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Hides every customer and the player; used when entering edit mode.
    /// </summary>
    public void hideAllMonsters()
    {
        foreach (MonsterSprite ms in this.monsters)
        {
            ms.gameObject.SetActive(false);
        }
        
        this.player.gameObject.SetActive(false);
    }

    public void showAllMonsters()
    {
        foreach (MonsterSprite ms in this.monsters)
        {
            ms.gameObject.SetActive(true);
        }
        
        this.player.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the average review score with one decimal, so 3.46 becomes "3.5".
    /// </summary>
    private void showReviewScores()
    {
        float score = GameData.instance.getAvgReviewScores();
        Utils.changeText(this.lblReviewScore, score.ToString("F1"));
    }

    /// <summary>
    /// Credits the player, refreshes the money display and plays the cash sound.
    /// </summary>
    public void increaseMoney(int money)
    {
        GameData.instance.playerData.increaseMoney(money);
        this.playerInfoPanel.showPlayerMoney(true);
        
        SoundManager.play("cash_register", 0f, false);
    }

    /// <summary>
    /// Checks that the player has the item's price and materials before building; nothing is spent
    /// here, since consumeResource runs when the build finishes. If something is already being
    /// built, the player confirms the replacement.
    /// </summary>
    public void readyToMakeItem(Item item)
    {
        if (item != null)
        {
            int itPrice = item.price;

            // check whether has enough money
            if (GameData.instance.playerData.money < itPrice)
            {
                // Money shortage stops before materials are checked.
                this.growl("S_GROWL_MONEY_IS_NOT_ENOUGH");
                SoundManager.playError();
                return;
            }

            // check whether has enough materials
            Dictionary<ItemMaterial.Type, int> reqMats = item.getMaterials();
            // The first missing material type stops the request.
            foreach (ItemMaterial.Type type in reqMats.Keys)
            {
                int requiredMat = reqMats[type];
                int haveMat = GameData.instance.getMaterialNumber(type);
                if (haveMat < requiredMat)
                {
                    this.growl("S_GROWL_MATERIALS_ARE_NOT_ENOUGH");
                    SoundManager.playError();
                    return;
                }
            }

            this.log("has a buildingitem: " + this.player.hasBuildingItem());
            // if the player is alreay building another item, show alert to prompt to replace it
            if (this.player.hasBuildingItem())
            {
                // The confirm callback does the same work as the direct path.
                this.confirm("S_CONFIRM_READY_MAKE_ITEM", delegate()
                {
                    this.processReadyToMakeItem(item);
                });
            }
            else
            {
                this.processReadyToMakeItem(item);
            }
        }
        else
        {
            this.logWarning("item parameter is null!");
        }
    }

    /// <summary>
    /// Replaces the current build with this item: the old one stops, and if a maker matches the
    /// item kind the game resumes, the item is remembered per kind and as the last build, and the
    /// player walks to the maker. The maker dialog closes either way.
    /// </summary>
    private void processReadyToMakeItem(Item item)
    {
        // stop making current one
        this.player.stopBuildingItem();
        
        SoundManager.play("make_item", 0f, false);
        
        ItemMakerSprite maker = this.getItemMakerSpriteByItemKind(item.kind);
        if (maker != null)
        {
            this.resume();
            this.player.setBuildingItem(item);
            
            if (item.isWeapon)
            {
                TempData.instance.lastBuildingWeapon = item;
            }
            else if (item.isArmor)
            {
                TempData.instance.lastBuildingArmor = item;
            }
            else if (item.isPotion)
            {
                TempData.instance.lastBuildingPotion = item;
            }
            // lastBuildingItem is what onFinishBuildingItem repeats while remainBuildNumber stays
            // above zero.
            TempData.instance.lastBuildingItem = item;
            
            this.player.moveToTargetObject(maker.gameObject);
        }

        this.hideItemMakerDlg();
    }

    /// <summary>
    /// Adds the base list plus each of sixteen scene dialogs that is visible.
    /// </summary>
    public override List<MyDialog> getCurrVisibleDialogs()
    {
        List<MyDialog> dlgArr = base.getCurrVisibleDialogs();

        if (this.itemMakerDlg != null && this.itemMakerDlg.isVisible())
        {
            dlgArr.Add(this.itemMakerDlg);
        }

        if (this.upgradeMakerDlg != null && this.upgradeMakerDlg.isVisible())
        {
            dlgArr.Add(this.upgradeMakerDlg);
        }

        if (this.itemListDlg != null && this.itemListDlg.isVisible())
        {
            dlgArr.Add(this.itemListDlg);
        }

        if (this.materialListDlg != null && this.materialListDlg.isVisible())
        {
            dlgArr.Add(this.materialListDlg);
        }

        if (this.materialInfoDlg != null && this.materialInfoDlg.isVisible())
        {
            dlgArr.Add(this.materialInfoDlg);
        }

        if (this.monsterListDlg != null && this.monsterListDlg.isVisible())
        {
            dlgArr.Add(this.monsterListDlg);
        }

        if (this.monsterHandbookDlg != null && this.monsterHandbookDlg.isVisible())
        {
            dlgArr.Add(this.monsterHandbookDlg);
        }

        if (this.monsterBlacklistDlg != null && this.monsterBlacklistDlg.isVisible())
        {
            dlgArr.Add(this.monsterBlacklistDlg);
        }

        if (this.reviewListDlg != null && this.reviewListDlg.isVisible())
        {
            dlgArr.Add(this.reviewListDlg);
        }

        if (this.enchantItemDlg != null && this.enchantItemDlg.isVisible())
        {
            dlgArr.Add(this.enchantItemDlg);
        }

        if (this.achievementDlg != null && this.achievementDlg.isVisible())
        {
            dlgArr.Add(this.achievementDlg);
        }

        if (this.dailyRewardDlg != null && this.dailyRewardDlg.isVisible())
        {
            dlgArr.Add(this.dailyRewardDlg);
        }

        if (this.eqListDlg != null && this.eqListDlg.isVisible())
        {
            dlgArr.Add(this.eqListDlg);
        }

        if (this.skillTreeDlg != null && this.skillTreeDlg.isVisible())
        {
            dlgArr.Add(this.skillTreeDlg);
        }
        
        if (this.analyticsDlg != null && this.analyticsDlg.isVisible())
        {
            dlgArr.Add(this.analyticsDlg);
        }

        if (this.eventInfoDlg != null && this.eventInfoDlg.isVisible())
        {
            dlgArr.Add(this.eventInfoDlg);
        }

        return dlgArr;
    }

    /// <summary>
    /// Opens the depository list through the shared click routine.
    /// </summary>
    private void onClickDepository(MyObject myobj)
    {
        this.onClickObjectRoutine(myobj, delegate ()
            {
                this.showStashItemListDlg();
            }, true);
    }

    /// <summary>
    /// Clicking the crystal ball tries a rewarded video.
    /// </summary>
    private void onClickCrystallBall(MyObject myobj)
    {
        this.onClickObjectRoutine(myobj, delegate ()
            {
                this.attemptShowVideoAD();
            });
    }

    private void onClickPrizeCup(MyObject myobj)
    {
        this.onClickObjectRoutine(myobj, delegate ()
            {
                this.achievementDlg.show();
            });
    }

    private void onClickHandbook(MyObject myobj)
    {
        this.onClickObjectRoutine(myobj, delegate() 
            {
                this.showMonsterList(MonsterListDialog.Function.Handbook);
            });
    }

    /// <summary>
    /// bLeaving makes repeated presses change the scene only once.
    /// </summary>
    public void doArena()
    {
        if (!this.bLeaving)
        {
            SoundManager.play("beep");
            this.bLeaving = true;
            GameManager.Instance.changeScene("ArenaScene");
        }
    }

    /// <summary>
    /// During a tutorial the equipment list opens only if its button is the indicated target; the
    /// tutorial overlay is hidden and, in tutorial mode, state 15 follows.
    /// </summary>
    public void doShowEquipmentListDialog()
    {
        if (this.isShowingTutorial() && this.indicatedTarget != this.btnEquipment)
        {
            this.showDisableUIMsg();
            return;
        }

        if (this.tutorial.isActiveAndEnabled)
            this.tutorial.gameObject.SetActive(false);

        this.eqListDlg.show(MyDialog.AnimationMode.Slide);

        if (this.bTutorialEnabled)
        {
            this.clearIndicators();
            this.showTutorial(15);
        }
    }

    /// <summary>
    /// Opening the skill tree pauses the game and shows the paused label; dialogDidHide resumes
    /// when it closes.
    /// </summary>
    public void doShowSkillTreeDialog()
    {
        if (this.isShowingTutorial())
        {
            this.showDisableUIMsg();
            return;
        }

        this.skillTreeDlg.show(MyDialog.AnimationMode.Slide);
        this.pause();
        this.updatePauseButton(false);
        this.lblPaused.SetActive(true);
    }

    /// <summary>
    /// Blocked while a tutorial is showing.
    /// </summary>
    public void doShowAnalyticsDialog()
    {
        if (this.isShowingTutorial())
        {
            this.showDisableUIMsg();
            return;
        }

        this.analyticsDlg.show(MyDialog.AnimationMode.Slide);
    }

    public bool isInEditMode()
    {
        return this.bEditMode;
    }

    /// <summary>
    /// Toggles edit mode. In a tutorial, entering is allowed only at state 18 and leaving only at
    /// state 22. Entering pauses the shop, hides props and customers, opens the stash and grid, and
    /// re-marks each placed piece's cells. Leaving reverses this, shows navigation the tutorial
    /// progress allows, and may start an equipment tutorial.
    /// </summary>
    public void doSwitchEditMode()
    {
        if (this.isShowingTutorial())
        {
            if (bEditMode)
            {
                if (this.tutorial.state != 22)
                {
                    this.showDisableUIMsg();
                    return;
                }
            }
            else
            {
                if (this.tutorial.state != 18)
                {
                    this.showDisableUIMsg();
                    return;
                }
            }
        }

        SoundManager.play("beep");
        
        this.bEditMode = !this.bEditMode;

        // The paused label is hidden in both directions.
        if (this.bPaused)
            this.lblPaused.SetActive(false);

        if (this.bEditMode)
        {
            this.pause();
            hideAllMonsters();
            lblPaused.SetActive(false);
            weaponMaker.hide();
            armorMaker.hide();
            potionMaker.hide();
            crystalBall.SetActive(false);
            prizeCup.SetActive(false);
            handbook.SetActive(false);
            storeSign.SetActive(false);
            reviewBoard.SetActive(false);
            adBoard.SetActive(false);
            toolbar.SetActive(false);
            drawingBoard.SetActive(false);
            btnMarketArea.SetActive(false);
            btnMapArea.SetActive(false);
            btnArenaArea.SetActive(false);
            this.hideEventButton();
            // The stash strip is rebuilt with its scroll offset reset.
            stashArea.SetActive(true);
            gridArea.SetActive(true);
            editModePanel.SetActive(true);
            this.showStashEquipments(true);
            // Every cell is reset before each placed piece re-claims its rectangle and edge rows.
            this.resetGrids();
            foreach (EquipmentSprite eqs in this.equipments)
            {
                eqs.makeDraggable();
                this.checkGrids(eqs);
                this.checkEdgeGrids(eqs);
            }
            // Crafting panels are removed because equipment may move.
            this.clearAllCraftingItemPanels();

            if (this.bTutorialEnabled)
            {
                this.showTutorial(19);
            }
        }
        else
        {
            this.showAllMonsters();
            this.resume();
            this.updatePauseButton();
            weaponMaker.show();
            armorMaker.show();
            potionMaker.show();
            crystalBall.SetActive(true);
            prizeCup.SetActive(true);
            handbook.SetActive(true);
            storeSign.SetActive(true);
            reviewBoard.SetActive(true);
            adBoard.SetActive(true);
            toolbar.SetActive(true);
            this.updateDrawingBoard();

            // Market needs the basic tutorial; map and arena need the advance one.
            if (Tutorial.isFinishedBasic())
                btnMarketArea.SetActive(true);
            if (Tutorial.isFinishedAdvance())
            {
                btnMapArea.SetActive(true);
                btnArenaArea.SetActive(true);
            }
            this.showEventButton();

            // Stash sprites are destroyed and placed equipment can no longer be dragged.
            this.hideStashEquipments();
            stashArea.SetActive(false);
            gridArea.SetActive(false);
            editModePanel.SetActive(false);
            foreach (EquipmentSprite eqs in this.equipments)
            {
                eqs.removeDraggable();
            }

            this.updateToolbar();

            if (this.bTutorialEnabled)
            {
                this.showTutorial(23);
            }
            else
            {
                // Equipment tutorials are tried in order and the first that starts ends the chain.
                bool a = false;
                if (!a) a = this.showEquipmentTutorial(Equipment.Type.Decomposer);
                if (!a) a = this.showEquipmentTutorial(Equipment.Type.Repairer);
                if (!a) a = this.showEquipmentTutorial(Equipment.Type.Enchanter);
                if (!a) a = this.showEquipmentTutorial(Equipment.Type.Transformer);
                if (!a) a = this.showEquipmentTutorial(Equipment.Type.OperatingTable);
            }
        }
    }

    /// <summary>
    /// Scroll presses are ignored while the strip is still animating.
    /// </summary>
    public void doShiftRightDisplayPanel()
    {
        SoundManager.play("beep");
        GameObject displayArea = this.stashArea.transform.Find("Display Panel").gameObject;
        Scrollable sc = displayArea.GetComponent<Scrollable>();
        if (sc != null && !sc.isAnimating())
        {
            sc.shiftRight();
        }
    }

    public void doShiftLeftDisplayPanel()
    {
        SoundManager.play("beep");
        GameObject displayArea = this.stashArea.transform.Find("Display Panel").gameObject;
        Scrollable sc = displayArea.GetComponent<Scrollable>();
        if (sc != null && !sc.isAnimating())
        {
            sc.shiftLeft();
        }
    }

    /// <summary>
    /// During a tutorial materials open only at state 5; in tutorial mode the dialog is disabled
    /// and state 6 follows after 0.3 s.
    /// </summary>
    public void doShowMaterials()
    {
        if (this.isShowingTutorial() && this.tutorial.state != 5)
        {
            this.showDisableUIMsg();
            return;
        }
        this.showMaterialListDlg(false);

        if (this.bTutorialEnabled)
        {
            this.materialListDlg.disableGUI();
            this.clearIndicators();
            Utils.delayProcess(0.3f, delegate ()
                {
                    this.showTutorial(6);
                });
        }
    }

    /// <summary>
    /// During a tutorial the customer list opens only at state 60.
    /// </summary>
    public void doShowCustomers()
    {
        if (this.isShowingTutorial())
        {
            if (this.tutorial.state != 60)
            {
                this.showDisableUIMsg();
                return;
            }

            this.clearIndicators();
        }
        
        this.showMonsterList(MonsterListDialog.Function.Normal);
    }
    
    /// <summary>
    /// Refreshes the list only while it is visible.
    /// </summary>
    public void updateMonsterListDialog()
    {
        if (this.monsterListDlg.isVisible())
        {
            this.monsterListDlg.updateDisplay();
        }
    }

    /// <summary>
    /// During a promotion the ad board reports the time left; otherwise it offers a new one at
    /// PROMOTION_REQ_MONEY_FACTOR times the player's level, and confirmedPromotion checks the money
    /// again.
    /// </summary>
    private void onClickAdPanel(MyObject myobj)
    {
        this.onClickObjectRoutine(myobj, delegate ()
            {
                if (GameData.instance.isInPromotion())
                {
                    int time = GameData.instance.remainPromotionTime;
                    String msg = Utils.getString("S_ALERT_THERE_IS_ALREADY_A_PORMOTION", time);
                    this.alert(msg);
                }
                else
                {
                    Sprite spGold = Utils.getSpriteFromSheet("icon_gold", null);
                    int cost = Const.PROMOTION_REQ_MONEY_FACTOR * player.dataobj.level;
                    String costStr = cost.ToString();
                    this.confirmCust("S_CONFIRM_PROCESS_PROMOTION", delegate ()
                        {
                            this.confirmedPromotion();
                        }, null, spGold, costStr, 50f);
                }
            });
    }

    private void onClickSign(MyObject myobj)
    {
        this.onClickObjectRoutine(myobj, delegate()
            {
                this.reviewListDlg.show(MyDialog.AnimationMode.Slide);
            });
    }

    private void onClickDrawingBoard(MyObject myobj)
    {
        this.onClickObjectRoutine(myobj, delegate ()
        {
            this.showDrawBoardDialog();
        });
    }

    /// <summary>
    /// Refused while the doors are moving. Otherwise a confirm is shown whose text depends on the
    /// current state, and the close-shop tutorial advances to state 3007.
    /// </summary>
    private void onClickSwitcher(MyObject myobj)
    {
        if (bDoorAnimating)
        {
            this.growl("S_GROWL_DISABLE_UI_TEMPORARILY");
            return;
        }

        this.onClickObjectRoutine(myobj, delegate()
            {
                string key = (TempData.instance.bShopClosed)? "S_CONFIRM_OPEN_SHOP" : "S_CONFIRM_CLOSE_SHOP";
                this.confirm(key, delegate()
                    {
                        this.confirmedSwitcher();
                    });
            });

        if (this.tutorial.isCloseShopTutorial())
            this.tutorial.play(3007, false, 0f, false);
    }

    /// <summary>
    /// Flips the closed flag, slides the doors and, when closing, sends every customer in the shop
    /// out.
    /// </summary>
    private void confirmedSwitcher()
    {
        TempData.instance.bShopClosed = !TempData.instance.bShopClosed;
        bool bClosed = TempData.instance.bShopClosed;
        this.updateDoorPos(true);
        
        SoundManager.play("machine_2", 0f, false);

        if (bClosed)
            this.makeAllCustomersLeaving();
    }

    /// <summary>
    /// Only customers inside the shop are forced to leave.
    /// </summary>
    private void makeAllCustomersLeaving()
    {
        foreach (MonsterSprite ms in this.monsters)
        {
            if (ms.isInShop())
            {
                ms.forceLeaving();
            }
        }
    }

    /// <summary>
    /// Closed doors sit at x ±0.43 and open ones at ±1.1, at the same y. Animated, both slide
    /// linearly for 5 s with their nav obstacles disabled, and both obstacles are enabled when the
    /// delay ends. Without animation the doors jump to place and the obstacles are enabled only
    /// when closed.
    /// </summary>
    private void updateDoorPos(bool bAnimation = false)
    {
        bool bIsClosed = TempData.instance.bShopClosed;

        Vector2 leftPos = (bIsClosed)? new Vector2(-0.43f, -3.147f) : new Vector2(-1.1f, -3.147f);
        Vector2 rightPos = (bIsClosed)? new Vector2(0.43f, -3.147f) : new Vector2(1.1f, -3.147f);

        if (bAnimation)
        {
            this.bDoorAnimating = true;

            float duration = 5f;
            this.leftDoor.transform.DOMove(leftPos, duration).SetEase(Ease.Linear);
            this.rightDoor.transform.DOMove(rightPos, duration).SetEase(Ease.Linear);

            PolyNavObstacle obs1 = this.leftDoor.GetComponent<PolyNavObstacle>();
            PolyNavObstacle obs2 = this.rightDoor.GetComponent<PolyNavObstacle>();
            obs1.enabled = false;
            obs2.enabled = false;

            Utils.delayProcess(duration, delegate() 
                {
                    this.bDoorAnimating = false;
                    obs1.enabled = true;
                    obs2.enabled = true;
                });
        }
        else
        {
            this.leftDoor.transform.position = leftPos;
            this.rightDoor.transform.position = rightPos;

            PolyNavObstacle obs1 = this.leftDoor.GetComponent<PolyNavObstacle>();
            PolyNavObstacle obs2 = this.rightDoor.GetComponent<PolyNavObstacle>();
            obs1.enabled = bIsClosed;
            obs2.enabled = bIsClosed;
        }
    }

    public bool isShopClosed()
    {
        return TempData.instance.bShopClosed;
    }

    /// <summary>
    /// Returns true when the player is already building an item of this maker's kind; in that case
    /// the player is also sent to the maker.
    /// </summary>
    private bool isBuildingItemMaker(ItemMakerSprite maker)
    {
        bool bStart = false;
        
        Item it = player.getBuildingItem();
        if (it != null && maker != null)
        {
            if ((it.kind == Item.Kind.Weapon && maker.dataobj.type == ItemMaker.Type.WeaponMaker) ||
                (it.kind == Item.Kind.Armor && maker.dataobj.type == ItemMaker.Type.ArmorMaker) ||
                (it.kind == Item.Kind.Potion && maker.dataobj.type == ItemMaker.Type.PotionMaker))
            {
                // move the player to the craft target directly
                this.player.moveToTargetObject(maker.gameObject);
                bStart = true;
            }
        }

        return bStart;
    }

    /// <summary>
    /// Click on a maker. Guards run in order: component, swallow flag, tutorial (weapon maker at
    /// states 11, 24 or 28 only), animation, busy player. Then an unbuilt maker offers to build;
    /// one building the current item kind sends the player there with a growl; otherwise the maker
    /// dialog opens.
    /// </summary>
    private void onClickMaker(MyObject myobj)
    {
        ItemMakerSprite maker = myobj.GetComponent<ItemMakerSprite>();
        if (maker == null)
        {
            this.logWarning("cannot get the item maker sprite component!!!");
            return;
        }

        if (this.bHasTriggerMaker)
        {
            this.bHasTriggerMaker = false;
            return;
        }

        if (this.isShowingTutorial())
        {
            if (maker != this.weaponMaker)
            {
                this.showDisableUIMsg();
                return;
            }
            if (this.tutorial.state != 11 && this.tutorial.state != 24 && this.tutorial.state != 28)
            {
                this.showDisableUIMsg();
                return;
            }
        }

        if (maker.bAnimating)
        {
            this.log("maker is animating...");
            return;
        }
        
        if (this.player.isBusy)
        {
            this.log("player is busy...");
            return;
        }

        // The cost shown is the maker's upgrade cost, since building is its first upgrade.
        this.onClickObjectRoutine(myobj, delegate ()
            {
                if (!maker.dataobj.isAlreadyBuilt())
                {
                    String s = Utils.getString("S_CONFIRM_BUILD_ITEM_MAKER", maker.dataobj.getName());
                    Sprite spGold = Utils.getSpriteFromSheet("icon_gold", null);
                    String cost = maker.dataobj.getUpgradeCost().ToString();
                    this.confirmCust(s, delegate ()
                        {
                            this.confirmedUpgradeMaker(maker.dataobj, ItemMaker.Attribute.Unknown);

                            if (this.bTutorialEnabled)
                            {
                                this.showTutorial(12);
                            }
                        }, null, spGold, cost, 50f);
                }
                else if (!this.isBuildingItemMaker(maker))
                {
                    this.showItemMakerDlg(maker);

                    if (this.bTutorialEnabled)
                    {
                        Utils.delayProcess(0.3f, delegate ()
                            {
                                this.showTutorial(25);
                            });
                    }
                }
                else
                {
                    this.growl("S_GROWL_CONTINUE_BUILDING_ITEM");
                }
            }, true);
    }

    /// <summary>
    /// Plays the magic effect on an object at its order +10 and destroys it after 1.5 s.
    /// </summary>
    public void playCastMagicAnimation(GameObject gobj, float scale = 1f)
    {
        GameObject orgObj = Resources.Load("Prefabs/anim_cast_magic_prefab", typeof(GameObject)) as GameObject;
        if (orgObj != null)
        {
            GameObject gObj = Instantiate(orgObj);
            gObj.transform.SetParent(this.transform);
            gObj.name = "cast magic animation";
            gObj.transform.localScale = new Vector2(scale, scale);
            gObj.transform.position = gobj.transform.position;

            int minOrder = Utils.getSortingOrder(gobj) + 10;
            Utils.setSortingOrder(gObj, minOrder);
            Destroy(gObj, 1.5f);
        }
    }

    /// <summary>
    /// Maps a maker's type to its scene sprite; other types give null.
    /// </summary>
    public ItemMakerSprite getItemMakerSpriteByData(ItemMaker maker)
    {
        ItemMakerSprite curr = null;
        switch (maker.type)
        {
            case ItemMaker.Type.WeaponMaker:
                curr = this.weaponMaker;
                break;
            case ItemMaker.Type.ArmorMaker:
                curr = this.armorMaker;
                break;
            case ItemMaker.Type.PotionMaker:
                curr = this.potionMaker;
                break;
        }
        return curr;
    }

    /// <summary>
    /// Maps an item kind to its maker sprite; other kinds give null.
    /// </summary>
    public ItemMakerSprite getItemMakerSpriteByItemKind(Item.Kind kind)
    {
        ItemMakerSprite curr = null;
        switch (kind)
        {
            case Item.Kind.Weapon:
                curr = this.weaponMaker;
                break;
            case Item.Kind.Armor:
                curr = this.armorMaker;
                break;
            case Item.Kind.Potion:
                curr = this.potionMaker;
                break;
        }
        return curr;
    }

    /// <summary>
    /// Closes the maker dialogs and upgrades the maker. On success, smoke plays for 3 s while the
    /// sprite is marked animating, then the sprite is rebuilt, its parts shown for the new level,
    /// and above level 1 the magic effect plays. On failure the mask is hidden and an alert appears
    /// after 0.03 s. Returns whether it upgraded.
    /// </summary>
    public bool confirmedUpgradeMaker(ItemMaker maker, ItemMaker.Attribute attr)
    {
        this.itemMakerDlg.hide();
        this.upgradeMakerDlg.hide();
        
        bool bForward = false;

        if (maker.upgrade(attr))
        {
            this.showPlayerInfo(true);
            SoundManager.play("build_house", 0f, false);

            float orderTime = 3f;

            // The weapon maker's smoke is scaled 1.4 above level 1.
            float scale = 1f;
            if (maker.level > 1 && maker.type == ItemMaker.Type.WeaponMaker)
                scale = 1.4f;
            ItemMakerSprite ims = this.getItemMakerSpriteByData(maker);
            ims.bAnimating = true;
            GameObject anim = this.playRotatingSmokeAnimation(ims.transform.position, scale);
            Utils.setSortingOrder(anim, Utils.getSortingOrder(ims) + 5);

            Utils.delayProcess(orderTime, delegate ()
                {
                    GameObject.Destroy(anim);
                    ims.init();

                    // Magic uses scale 1.3 on the weapon maker and 1 elsewhere.
                    scale = (ims == this.weaponMaker) ? 1.3f : 1f;
                    this.updateItemMakerDisplay(ims);
                    ims.bAnimating = false;

                    if (maker.level > 1)
                    {
                        this.playCastMagicAnimation(ims.gameObject, scale);
                        SoundManager.play("cast_magic_5");
                    }
                });

            bForward = true;
        }
        else
        {
            this.hideMask();
            Utils.delayProcess(0.03f, delegate() 
                {
                    this.alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
                    SoundManager.playError();
                });
        }

        return bForward;
    }

    /// <summary>
    /// Charges PROMOTION_REQ_MONEY_FACTOR times the player's level and starts a promotion; a
    /// shortage shows an alert after 0.03 s.
    /// </summary>
    private void confirmedPromotion()
    {
        int money = GameData.instance.playerData.money;
        int cost = Const.PROMOTION_REQ_MONEY_FACTOR * this.player.dataobj.level;
        
        if (money >= cost)
        {
            GameData.instance.playerData.decreaseMoney(cost);
            GameData.instance.startPromotion();
            this.showPlayerInfo(true);

            SoundManager.play("promotion", 0f, false);
            this.playFireworks(4);
        }
        else
        {
            Utils.delayProcess(0.03f, delegate() 
                {
                    this.alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
                    SoundManager.playError();
                });
        }
    }

    /// <summary>
    /// True when the customer's feet are in either spawn area.
    /// </summary>
    public bool isMonsterOnSpawnArea(MonsterSprite ms)
    {
        if (ms != null)
        {
            return this.isMonsterOnTheArea(ms, this.leftSpawnArea) || 
                this.isMonsterOnTheArea(ms, this.rightSpawnArea);
        }
        return false;
    }

    public bool isMonsterOnOutsideArea(MonsterSprite ms)
    {
        if (ms != null)
        {
            GameObject area = this.doorOutsideArea;
            return this.isMonsterOnTheArea(ms, area);
        }
        return false;
    }

    /// <summary>
    /// Tests the foot position against the area's bounds; a null argument logs a warning and
    /// returns false.
    /// </summary>
    public bool isMonsterOnTheArea(MonsterSprite ms, GameObject area)
    {
        if (ms != null && area != null)
        {
            Vector2 pos = ms.getFootPos();
            return Utils.isPosInsideArea(pos, area);
        }
        else
        {
            Utils.logWarning("monster sprite or area is null!");
        }
        return false;
    }

    public bool isMonsterInsideShopArea(MonsterSprite ms)
    {
        return this.isMonsterOnTheArea(ms, this.shopArea);
    }

    /// <summary>
    /// While a tutorial target is indicated, only that equipment can be triggered.
    /// </summary>
    public bool isAbleToTriggerEquipment(EquipmentSprite eqs)
    {
        if (this.indicatedTarget != null && eqs != null && this.indicatedTarget != eqs.gameObject)
        {
            this.showDisableUIMsg();
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// During a tutorial only the indicated UI object can select. Prototypes open the prototype
    /// dialog and others the item info dialog; at tutorial state 26 state 27 follows after 0.3 s.
    /// </summary>
    public void onSelectItem(Item item, ItemInfoDialog.Mode mode)
    {
        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
        if (this.indicatedTarget != null && this.indicatedTarget != selectedObj)
        {
            this.showDisableUIMsg();
            return;
        }

        if (item.bPrototype)
        {
            this.itemPrototypeDlg.show(this, item);
        }
        else
        {
            this.showItemInfo(item, mode);
        }

        if (this.bTutorialEnabled)
        {
            this.clearIndicators();
            
            if (this.tutorial.state == 26)
            {
                this.itemInfoDlg.disableGUI();
                Utils.delayProcess(0.3f, delegate ()
                    {
                        this.showTutorial(27);
                    });
            }
        }
    }

    public void showItemMakerDlg(ItemMakerSprite ims)
    {
        this.itemMakerDlg.show(ims.dataobj);
    }
    
    public void hideItemMakerDlg()
    {
        this.itemMakerDlg.hide();
    }
    
    public void showUpgradeMakerDlg(ItemMaker maker)
    {
        this.upgradeMakerDlg.show(maker);
    }

    public void hideUpgradeMakerDlg()
    {
        this.upgradeMakerDlg.hide();
    }

    /// <summary>
    /// Opens the item list for a rack with a title by kind; other kinds get a null title.
    /// </summary>
    public void showItemListDlg(RackSprite rs)
    {
        if (rs == null)
        {
            this.logWarning("rack sprite is null!");
            return;
        }
        
        Rack data = rs.getData();
        Item.Kind kind = data.acceptableItemKind;
        
        List<Item> items = data.getAppearedItems();
        
        String title = null;
        switch (kind)
        {
            case Item.Kind.Weapon:
                title = Utils.getString("S_SHOP_WEAPONS");
                break;
            case Item.Kind.Armor:
                title = Utils.getString("S_SHOP_ARMORS");
                break;
            case Item.Kind.Potion:
                title = Utils.getString("S_SHOP_POTIONS");
                break;
        }
        this.itemListDlg.show(title, items, ItemInfoDialog.Mode.Rack);

        if (this.bTutorialEnabled)
        {
            this.clearIndicators();
            this.showTutorial(35);
        }
    }

    /// <summary>
    /// Lists stash items that have not disappeared, while the remaining-capacity count uses all
    /// stored items: capacity 20 with 14 stored, 2 of them disappeared, shows "(6)" and 12 entries.
    /// </summary>
    public void showStashItemListDlg()
    {
        List<Item> allItems = GameData.instance.getStashItems();
        List<Item> presentedItems = new List<Item>();
        foreach (Item it in allItems)
        {
            if (!it.bDisappear)
                presentedItems.Add(it);
        }

        String title = Utils.getString("S_DEPOSITORY_ITEMS");
        int cap = GameData.instance.getDepositoryCapacity();
        int rmain = cap - allItems.Count;
        title += " (" + rmain + ")";
        
        this.itemListDlg.show(title, presentedItems, ItemInfoDialog.Mode.Depository);

        if (this.bTutorialEnabled)
        {
            this.clearIndicators();
            this.showTutorial(35);
        }
    }
    
    /// <summary>
    /// Opens a list of all shop items for the mode. Transform target lists the same kind; transform
    /// additive uses the transform dialog's target if visible. English titles get spaces added.
    /// </summary>
    public void showAllItemListDlg(ItemInfoDialog.Mode mode)
    {
        bool bCapableOnly = true;
        
        Item targetItem = null;
        bool bShowSameKind = false;
        String title = null;

        switch (mode)
        {
            case ItemInfoDialog.Mode.Decompose:
                title = Utils.getString("S_DECOMPOSER_ITEM_LIST_DLG_TITLE");
                if (this.tutorial.isDecomposerTutorial())
                {
                    this.showTutorial(7105);
                }
                break;
            case ItemInfoDialog.Mode.PickForRecommend:
                title = Utils.getString("S_RECOMMEND_ITEM_LIST_DLG_TITLE");
                break;
            case ItemInfoDialog.Mode.PickForTransformTarget:
                title = Utils.getString("S_CHOOSE");
                if (GameManager.isEnglish())
                    title += " a ";
                title += Utils.getString("S_TRANSFORMER_TARGET");
                bShowSameKind = true;
                break;
            case ItemInfoDialog.Mode.PickForTransformAdditive:
                title = Utils.getString("S_CHOOSE");
                if (GameManager.isEnglish())
                    title += " ";
                title += Utils.getString("S_TRANSFORMER_ADDITIVE");
                if (this.transformDlg.isVisible())
                {
                    targetItem = this.transformDlg.getTargetItem();
                }
                else
                {
                    this.logWarning("transformDlg is not visible!");
                }
                break;
        }

        List<Item> allItems = GameData.instance.getAllShopItems(bCapableOnly, targetItem, bShowSameKind);
        this.itemListDlg.show(title, allItems, mode);
    }
    
    public void hideItemListDlg()
    {
        this.itemListDlg.hide();
    }
    
    /// <summary>
    /// Sets the choose and exchange flags before showing.
    /// </summary>
    public void showMaterialListDlg(bool bForChoose = false, bool bForExchange = false)
    {
        this.materialListDlg.bForChoose = bForChoose;
        this.materialListDlg.bForExchange = bForExchange;
        
        this.materialListDlg.show(MyDialog.AnimationMode.Slide);
    }

    public void showEquipmentInfo(Equipment eq)
    {
        this.eqInfoDlg.show(eq);
    }

    public void showTransformDialog()
    {
        this.transformDlg.show(MyDialog.AnimationMode.Slide);

        if (this.tutorial.isTransformerTutorial())
            this.showTutorial(7405);
    }

    public void showDrawBoardDialog()
    {
        this.drawBoardDlg.show();
    }

    public void showDrawMonsterDialog(Monster m)
    {
        this.drawMonsterDlg.show(m);
    }

    public void showBlacklistDialog()
    {
        if (this.selectedEQ != null)
        {
            this.monsterBlacklistDlg.show(this.selectedEQ.dataobj);
        }
        else
        {
            this.logWarning("there is no selected equipment!");
        }
    }

    public void updateDrawingMonster(Monster m)
    {
        if (m != null)
        {
            MonsterSprite ms = this.findMonsterSpriteByData(m);
            if (ms != null)
            {
                ms.restoreSprites();
            }
        }
    }

    /// <summary>
    /// Replaces the board's children with the saved drawing if the PNG exists and loads, one order
    /// above the board, then shows the board.
    /// </summary>
    public void updateDrawingBoard()
    {
        Utils.removeAllChildren(this.drawingBoard);

        String fpath = DrawBoardDialog.getStaticFilePath();
        FileInfo file = new FileInfo(fpath);

        if (file.Exists)
        {
            Sprite sprite = Utils.loadPNG2Sprite(fpath);
            if (sprite != null)
            {
                GameObject gObj = Utils.createSpriteGameObject(sprite);
                gObj.transform.SetParent(this.drawingBoard.transform);
                gObj.transform.localPosition = new Vector2(0f, 0f);
                gObj.transform.localScale = new Vector2(1f, 1f);
                
                int minOrder = Utils.getSortingOrder(this.drawingBoard);
                Utils.setSortingOrder(gObj, minOrder + 1);
            }
        }

        this.drawingBoard.SetActive(true);
    }

    /// <summary>
    /// Closes the list and passes the material only to a duplicator or material exchanger.
    /// </summary>
    public void didChooseMaterial(ItemMaterial.Type matType)
    {
        this.materialListDlg.hide();

        if (this.selectedEQ != null)
        {
            if (this.selectedEQ.dataobj.type == Equipment.Type.Duplicator 
                    || this.selectedEQ.dataobj.type == Equipment.Type.MaterialExchanger)
            {
                this.selectedEQ.setChosenMaterial(matType);
            }
        }
    }

    /// <summary>
    /// Flags the item as recommended, then adds it to the customer's choices; only success closes
    /// the list and increments the recommend count.
    /// </summary>
    private void confirmedRecommendItem(MonsterSprite ms, Item item)
    {
        item.bRecommended = true;
        
        if (ms.addChosenItem(item))
        {
            this.hideItemListDlg();
            ms.talking(null, true);
            ms.speak("S_SPEAK_THANK_RECOMMEND", 1f, true, 2.5f);

            GameData.instance.increaseTotalRecommendItems();
            this.updatePrizeCupDisplay();
        }
    }

    /// <summary>
    /// Passes the chosen items to the selected equipment and force-resumes.
    /// </summary>
    public void didChooseDecomposeItems(List<Item> itemList)
    {
        this.hideItemListDlg();
        this.selectedEQ.setOtherItemList(itemList);
        
        SoundManager.play("something_dropped", 0f, false);
        this.resume(true);
    }

    /// <summary>
    /// Handles an item picked from the list. For a waiting customer it checks tmpMoney and level,
    /// warns if the item is worse than what they have, then recommends. For a transformer it passes
    /// untransformed items to the transform dialog.
    /// </summary>
    public void didChooseItem(Item item)
    {
        if (item == null)
        {
            this.logWarning("item is null!");
            return;
        }

        if (this.waitingRecommendMonster != null)
        {
            MonsterSprite ms = this.waitingRecommendMonster;
            bool bPass = false;
            
            int itemPrice = item.getAcutalPrice();
            int requiredLevel = item.getRequiredLevel();
            
            // Affordability uses tmpMoney.
            if (ms.dataobj.tmpMoney >= itemPrice)
            { 
                if (ms.dataobj.level >= requiredLevel)
                {
                    bPass = true;
                }
                else
                {
                    this.alert("S_ALERT_MONSTER_CANNOT_EQUIP_ITEM");
                    SoundManager.playError();
                }
            }
            else
            {
                this.log("the monster doesn't have enough money to purchase the item. tmpMoney: " + ms.dataobj.tmpMoney);
                this.alert("S_ALERT_MONSTER_CANNOT_AFFORD");
                SoundManager.playError();
            }

            if (bPass)
            {
                // show a hint message to warn that there is already an item of that type
                bool bExisted = false;
                if (item.isWeapon)
                {
                    if (ms.dataobj.weapon != null)
                    {
                        float valueA = ms.caluclateWeaponValue(ms.dataobj.weapon);
                        float valueB = ms.caluclateWeaponValue((Weapon) item);
                        // The warning applies only if the new weapon scores lower than the current
                        // one.
                        bExisted = valueB < valueA;
                    }
                }
                else if (item.isArmor)
                {
                    Armor ar = (Armor) item;
                    Armor oldAr = ms.dataobj.getArmor(ar.type);
                    if (oldAr != null)
                    {
                        float valueA = ms.caluclateArmorValue(oldAr);
                        float valueB = ms.caluclateArmorValue(ar);
                        // Armour is compared with the current piece of the same type.
                        bExisted = valueB < valueA;
                    }
                }

                if (bExisted)
                {
                    // One time in seven the second confirm text is used.
                    int num = 1;
                    if (Utils.randomInt(7) == 0)
                        num++;
                    
                    string key = "S_CONFIRM_RECOMMEND_ITEM_" + num;
                    this.confirm(key, delegate ()
                    {
                        this.confirmedRecommendItem(ms, item);
                    });
                }
                else
                {
                    this.confirmedRecommendItem(ms, item);
                }
            }
        }
        // for transformer
        else if (this.selectedEQ != null && this.selectedEQ.dataobj.type == Equipment.Type.Transformer)
        {
            // Items already transformed are refused.
            if (!item.bTransformed)
            {
                this.hideItemListDlg();
                SoundManager.play("something_dropped", 0f, false);

                if (this.transformDlg.isVisible())
                {
                    this.transformDlg.didSelectItem(item);
                }
            }
            else
            {
                this.alert("S_ALERT_ITEM_ALREADY_TRANSFORMED");
                SoundManager.playError();
            }
        }
        else
        {
            this.logWarning("should not happen this!");
        }
    }

    public void hideMaterialListDlg()
    {
        this.materialListDlg.hide();
    }

    public void showMaterialInfoDlg(ItemMaterial.Type matType, Vector2 refPos)
    {
        this.materialInfoDlg.show(matType, refPos);
    }

    public void hideMaterialInfoDlg()
    {
        this.materialInfoDlg.hide();
    }

    /// <summary>
    /// Closes dependent dialogs with their parent: monster list closes its detail dialogs, item
    /// lists and the maker close item info. Closing a list in recommend mode cancels the
    /// recommendation and force-resumes.
    /// </summary>
    protected override void dialogWillHide(MyDialog dlg)
    {
        base.dialogWillHide(dlg);

        if (dlg == this.monsterListDlg)
        {
            if (this.monsterInfoDlg.isVisible())
                this.monsterInfoDlg.hide(MyDialog.AnimationMode.Slide, false);
            if (this.monsterHandbookDlg.isVisible())
                this.monsterHandbookDlg.hide(MyDialog.AnimationMode.Slide, false);
            if (this.monsterEqDlg.isVisible())
                this.monsterEqDlg.hide(MyDialog.AnimationMode.Slide, false);
        }

        if (dlg == this.monsterEqDlg && this.enchantItemDlg.isVisible())
        {
            this.enchantItemDlg.hide(MyDialog.AnimationMode.Slide, false);
        }

        if (dlg == this.itemListDlg || dlg == this.itemMakerDlg)
        {
            if (this.itemInfoDlg.isVisible())
                this.itemInfoDlg.hide(MyDialog.AnimationMode.Slide, false);
            if (this.itemPrototypeDlg.isVisible())
                this.itemPrototypeDlg.hide(MyDialog.AnimationMode.Slide, false);
            
            // cancel recommend mode
            if (this.itemListDlg.getMode() == ItemInfoDialog.Mode.PickForRecommend && this.waitingRecommendMonster != null)
            {
                // The customer is released so it can ask again.
                this.waitingRecommendMonster.resetHasResponsedFlag();
                this.waitingRecommendMonster = null;
                this.resume(true);
            }
        }
        
        if (dlg == this.itemMakerDlg && this.upgradeMakerDlg.isVisible())
        {
            this.upgradeMakerDlg.hide();
        }

        if (dlg == this.materialListDlg && this.materialInfoDlg.isVisible())
        {
            this.materialInfoDlg.hide(MyDialog.AnimationMode.Slide, false);
        }

        if (dlg == this.transformDlg && this.itemListDlg.isVisible())
        {
            this.itemListDlg.hide(MyDialog.AnimationMode.Slide, false);
        }
    }

    /// <summary>
    /// Refreshes the score and flags the review list to redraw.
    /// </summary>
    public void notifyReviewDataChanged()
    {
        this.showReviewScores();
        this.reviewListDlg.bUpdateDisplay = true;
    }

    /// <summary>
    /// Saves the player and every customer position and rebuilds TempData's list from the current
    /// sprites, which initMonsters restores on the next Start.
    /// </summary>
    private void saveMonsterPosition()
    {
        if (this.player != null)
        {
            this.player.savePositionInShop();
        }
        
        TempData.instance.clearPresentedMonsters();
        foreach (MonsterSprite ms in this.monsters)
        {
            ms.savePositionInShop();
            TempData.instance.addPresentedMonster(ms.dataobj);
        }
    }

    /// <summary>
    /// Ignored entirely in tutorial mode, including the base call. Backgrounding runs exitRoutine;
    /// returning resumes unless in edit mode, and a successful resume reruns initRoutine.
    /// </summary>
    protected override void OnApplicationPause(bool paused)
    {
        if (!this.bTutorialEnabled)
        {
            if (paused)
            {
                this.exitRoutine();
            }
            else
            {
                if (!this.bEditMode && this.resume())
                {
                    this.initRoutine();
                }
            }
            base.OnApplicationPause(paused);
        }
        else
        {
            Utils.log("it's in tutorial mode. so don't do anything.");
        }
    }

    /// <summary>
    /// Exit work is skipped in tutorial mode.
    /// </summary>
    public override void onExit()
    {
        if (!this.bTutorialEnabled)
        {
            this.exitRoutine();
            base.onExit();
        }
    }

    public void doViewEventInfo()
    {
        this.eventInfoDlg.show();
    }
    
    /// <summary>
    /// Returns to the main scene once; blocked during a tutorial.
    /// </summary>
    public override void doBack()
    {
        if (this.isShowingTutorial())
        {
            this.showDisableUIMsg();
            return;
        }

        if (!this.bLeaving)
        {
            this.bLeaving = true;
            SoundManager.play("beep");
            GameManager.Instance.changeScene("MainScene");
        }
    }

    public override GameObject getPauseButton()
    {
        return btnPause;
    }

    /// <summary>
    /// During a tutorial only allowed when the pause button is indicated; the decomposer and
    /// transformer tutorials advance before toggling.
    /// </summary>
    public override void doSwitchPause()
    {
        if (this.isShowingTutorial() && this.indicatedTarget != this.btnPause)
        {
            this.showDisableUIMsg();
            return;
        }

        // the decomposer tutorial#4 means the last pause
        if (this.tutorial.isDecomposerTutorial())
        {
            this.showTutorial(7104);
        }
        else if (this.tutorial.isTransformerTutorial())
        {
            this.showTutorial(7404);
        }
        base.doSwitchPause();
    }

    public void doViewReward()
    {
        if (this.isShowingTutorial())
        {
            this.showDisableUIMsg();
            return;
        }

        this.dailyRewardDlg.show();
    }
    
    /// <summary>
    /// Goes to the map once; blocked during a tutorial.
    /// </summary>
    public void doMap()
    {
        if (this.isShowingTutorial())
        {
            this.showDisableUIMsg();
            return;
        }

        if (!this.bLeaving)
        {
            SoundManager.play("beep");
            this.bLeaving = true;
            GameManager.Instance.changeScene("MapScene");
        }
    }
    
    /// <summary>
    /// During a tutorial market is allowed only at state 40.
    /// </summary>
    public void doMarket()
    {
        if (this.isShowingTutorial() && this.tutorial.state != 40)
        {
            this.showDisableUIMsg();
            return;
        }

        if (!this.bLeaving)
        {
            SoundManager.play("beep");
            this.bLeaving = true;
            GameManager.Instance.changeScene("MarketScene");
        }
    }

    public void showEnchantItemDlg(Item item)
    {
        this.enchantItemDlg.show(item);
    }

    /// <summary>
    /// Same kind-to-maker mapping as getItemMakerSpriteByItemKind.
    /// </summary>
    public ItemMakerSprite getTargetMakerByItem(Item it)
    {
        ItemMakerSprite maker = null;

        switch (it.kind)
        {
            case Item.Kind.Weapon:
                maker = this.weaponMaker;
                break;
            case Item.Kind.Armor:
                maker = this.armorMaker;
                break;
            case Item.Kind.Potion:
                maker = this.potionMaker;
                break;
        }

        return maker;
    }

    /// <summary>
    /// Spawns the smoke effect on the effect layer and plays its sound; the caller destroys it, and
    /// null is returned if the prefab is missing.
    /// </summary>
    public GameObject playRotatingSmokeAnimation(Vector2 pos, float scale = 1f)
    {
        GameObject orgObj = Resources.Load("Prefabs/anim_rotating_smoke_prefab", typeof(GameObject)) as GameObject;
        if (orgObj != null)
        {
            GameObject gObj = Instantiate(orgObj);
            gObj.transform.SetParent(this.effectLayer.transform);
            gObj.name = "Smoke Plume Animation";
            gObj.transform.position = pos;
            gObj.transform.localScale = new Vector2(scale, scale);
            SoundManager.play("smoke_puff", 0f, false);
            return gObj;
        }

        return null;
    }

    /// <summary>
    /// Shows the newly learnable attribute as an event from a random unlocked monster type if none
    /// given, then unlocks it right after the event is shown.
    /// </summary>
    public void showLearnItemAttrEvent(Monster.Type mType = Monster.Type.Unknown)
    {
        ItemAttr.Type attrType = ItemAttr.getNewUnlockedAttrType();
        if (attrType != ItemAttr.Type.Unknown)
        {
            if (mType == Monster.Type.Unknown)
            {
                mType = Monster.getRandomUnlockedMonsterType();
            }

            GameEvent ev = GameEvent.getInstance(GameEvent.Type.Notify_LearnItemAttr);
            ev.characterType = mType;
            ev.targetItemAttrType = attrType;
            this.showEvent(ev, delegate ()
                {
                    SoundManager.play("learn_something", 0f, false);
                });
            GameData.instance.unlockItemAttrType(attrType);
        }
        else
        {
            this.logWarning("the attr type is unknown!!");
        }
    }

    // for trigger from outside
    public void showDownloadEvent()
    {
        // Offered once to non-English players at or above the required level and not during a
        // tutorial; the tip count is set to 99 so it never repeats.
        if (!this.isShowingTutorial() && this.player.dataobj.level >= Const.TL_EVENT_DOWNLOAD_APP)
        {
            if (!GameManager.isEnglish()) // only for non-English users
            {
                GameEvent.Type aType = GameEvent.Type.DL_Legiondary;
                String key = aType.ToString();
                int count = GameData.instance.getTipCount(key);
                if (count == 0)
                {
                    GameData.instance.increaseTipCount(key, 99);
                    this.showDownloadEvent(aType);
                }
            }
            else
            {
                this.logWarning("it's english player... don't trigger this event!");
            }
        }
    }

    // for trigger from outside or from the method getCurrGameEvent
    public void showDownloadEvent(GameEvent.Type aType)
    {
        // Shows the event with a random unlocked monster type as the character.
        Monster.Type mType = Monster.getRandomUnlockedMonsterType();
        GameEvent ev = GameEvent.getInstance(aType);
        ev.characterType = mType;
        this.showEvent(ev);
    }

    /// <summary>
    /// Pauses the game and hides the event button while the event view is open.
    /// </summary>
    private void showEvent(GameEvent ev, EventView.DidSpeakDelegate callback = null)
    {
        if (ev != null)
        {
            this.pause();
            this.updatePauseButton(false);
            this.lblPaused.SetActive(true);
            
            this.btnEvent.SetActive(false);
            this.eventView.show(ev, callback);
        }
    }

    /// <summary>
    /// The event view is open while its game object is active in the hierarchy.
    /// </summary>
    public bool isProcessingEvent()
    {
        return this.eventView.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Shows and shines the event button when an event is pending.
    /// </summary>
    public void showEventButton()
    {
        if (GameData.instance.getEvent() != null)
        {
            this.btnEvent.SetActive(true);
            Transform imgTf = this.btnEvent.transform.Find("Image");
            Utils.shineObject(imgTf.gameObject);
        }
    }

    public void hideEventButton()
    {
        this.btnEvent.SetActive(false);
    }

    /// <summary>
    /// Debug grant: 100000 money, 300 gems and 30 of each of 60 material types, then saves monster
    /// positions.
    /// </summary>
    public void doTest()
    {
        print("test...");

        this.increaseMoney(100000);
        GameData.instance.increaseGem(300);
        int matNum = 30;
        for (int i = 0; i < 10; i++)
        {
            ItemMaterial.Type type1 = (ItemMaterial.Type) (100 + i);
            GameData.instance.increaseMaterial(type1, matNum);
            ItemMaterial.Type type2 = (ItemMaterial.Type) (200 + i);
            GameData.instance.increaseMaterial(type2, matNum);
        }
        for (int i = 0; i < 12; i++)
        {
            ItemMaterial.Type type = (ItemMaterial.Type) (300 + i);
            GameData.instance.increaseMaterial(type, matNum);
        }
        for (int i = 0; i < 28; i++)
        {
            ItemMaterial.Type type = (ItemMaterial.Type) (400 + i);
            GameData.instance.increaseMaterial(type, matNum);
        }

        this.saveMonsterPosition();
        this.showPlayerInfo(true);
    }

    /// <summary>
    /// Debug stock: one weapon, armour and potion per round into random capable racks; Alt gives 4
    /// rounds and Shift 12, Shift winning.
    /// </summary>
    public void doTest2()
    {
        int count = 1;
        if (this.bAltPressed)
            count = 4;
        if (this.bShiftPressed)
            count = 12;

        for (int i = 0; i < count; i++)
        {
            Weapon.Type type = Weapon.getRandomType();
            // Weapon and armour levels are the player's level divided by 10 plus a random 1 to 2,
            // capped at 10; potions divide by 20 and cap at 5.
            int level = this.player.dataobj.level / 10 + Utils.randomIntWithin(1, 2);
            if (level > 10) level = 10; // hardcode
            Weapon wp = Weapon.getInstance(type, level, Item.Quality.Unknown, true);
            RackSprite rs = this.getARandomRack(wp.kind, true);
            if (rs != null)
            {
                rs.addItem(wp);
            }
            else
            {
                this.log("there is no capable weapon rack...");
            }

            Armor.Type amType = Armor.getRandomType();
            int amLevel = this.player.dataobj.level / 10 + Utils.randomIntWithin(1, 2);
            if (amLevel > 10) amLevel = 10; // hardcode
            Armor am = Armor.getInstance(amType, amLevel, Item.Quality.Unknown, true);
            RackSprite rs2 = this.getARandomRack(am.kind, true);
            if (rs2 != null)
            {
                rs2.addItem(am);
            }
            else
            {
                this.log("there is no capable armor rack...");
            }

            Potion.Type potType = Potion.getRandomType();
            int potLevel = this.player.dataobj.level / 20 + Utils.randomIntWithin(1, 2);
            if (potLevel > 5) potLevel = 5; // hardcode
            Potion pot = Potion.getInstance(potType, potLevel, Item.Quality.Unknown, true);
            RackSprite rs3 = this.getARandomRack(pot.kind, true);
            if (rs3 != null)
            {
                rs3.addItem(pot);
            }
            else
            {
                this.log("there is no capable potion rack...");
            }
        }
        
        this.showItems();
    }

    /// <summary>
    /// Debug data: adds ten random reviews and then spawns customers (1, Alt 4, Shift 12) with
    /// 100000 money, five learnings of 13 magics each, stored as customers.
    /// </summary>
    public void doTest3()
    {
        int chance = 0;
        for (int i = 0; i < 10; i++)
        {
            Review.Score score = (Review.Score) Utils.randomIntWithin(1, 5);
            chance = Utils.randomInt(100);
            Item item = null;

            // A 0-99 roll picks the reviewed item: below 33 a weapon, below 66 armour, otherwise a
            // potion.
            if (chance < 33)
                item = Weapon.getInstance(Weapon.Type.Unknown, 1, Item.Quality.Unknown, true);
            else if (chance < 66)
                item = Armor.getInstance(Armor.Type.Unknown, 1, Item.Quality.Unknown, true);
            else
                item = Potion.getInstance(Potion.Type.Unknown, 1, Item.Quality.Unknown, true);

            String msg = Review.generateMessageByScoreAndItem(score, item);
            
            Monster.Type type = Monster.getRandomMonsterType();
            // Reviewer colours use channels from 160 to 255.
            byte rr = (byte) Utils.randomIntWithin(160, 255);
            byte gg = (byte) Utils.randomIntWithin(160, 255);
            byte bb = (byte) Utils.randomIntWithin(160, 255);
            Color32 color = new Color32(rr, gg, bb, 255);

            Review review = Review.getInstance(type, 1, color, msg, score);
            GameData.instance.addReview(review);
        }
        this.notifyReviewDataChanged();

        int count = 1;
        if (this.bAltPressed)
            count = 4;
        if (this.bShiftPressed)
            count = 12;

        for (int i = 0; i < count; i++)
        {
            Monster.Type type = Monster.Type.Unknown;
            Monster m = Monster.getInstance(type, GameData.instance.playerData.level, true, false);
            m.increaseMoney(100000); // testing
            MonsterSprite ms = this.generateMonster(m);
            
            if (ms != null)
            {
                ms.dataobj.decideSpeedInShop();
                ms.initWalkSpeed();

                bool bEqInfo = false;
                if (bEqInfo)
                {
                    float growRate = 0f;

                    // equip a dream item
                    int wpLv = ms.dataobj.level;
                    int wpLv2 = wpLv / 10 - Utils.randomInt(2);
                    if (wpLv2 < 1) wpLv2 = 1;
                    Weapon.Type wpDreamType = ms.dataobj.dreamWeapon;
                    Weapon wp = Weapon.getInstance(wpDreamType, wpLv2, Item.Quality.Unknown, true);
                    growRate = Utils.randomWithin(0.3f, 1f);
                    wp.increaseExtraAttr(growRate);
                    wp.bTransformed = Utils.chance(50);
                    ms.dataobj.feedItem(wp);
                    
                    // equip some items
                    for (int j = 0; j < 8; j++)
                    {
                        int lv = ms.dataobj.level;
                        int lv2 = lv / 10 - Utils.randomInt(2);
                        if (lv2 < 1) lv2 = 1;
                        Armor.Type amType = (Armor.Type)(j + 1);
                        Armor am = Armor.getInstance(amType, lv2, Item.Quality.Unknown, true);
                        
                        // testing the Armor Class upper bound
                        for (int t = 0; t < 10; t++)
                        {
                            am.feedNewAttr(ItemAttr.Type.ArmorClass);
                        }
                        
                        am.durability = am.maxDurability - Utils.randomInt(100);
                        growRate = Utils.randomWithin(0.3f, 1f);
                        am.increaseExtraAttr(growRate);
                        am.bTransformed = Utils.chance(50);
                        ms.dataobj.feedItem(am);
                    }

                    // drink some potions first
                    for (int j = 0; j < 4; j++)
                    {
                        int lv = ms.dataobj.level;
                        int lv2 = lv / 20 - Utils.randomInt(2);
                        if (lv2 < 1) lv2 = 1;
                        if (Utils.chance(100))
                        {
                            Potion pot = Potion.getInstance(Potion.Type.Unknown, lv2, Item.Quality.Unknown, true);
                            growRate = Utils.randomWithin(0.3f, 1f);
                            pot.increaseExtraAttr(growRate);
                            ms.dataobj.feedItem(pot);
                        }
                    }
                }
                

                // Indices 0 to 4 count from Slash, 5 to 8 from Healings and 9 to 12 from
                // Special_Moves.
                for (int magIndex = 0; magIndex < 13; magIndex++) 
                {
                    Magic.Type magType = Magic.Type.Unknown;
                    if (magIndex > 8)
                    {
                        magType = Magic.Type.Special_Moves + (magIndex - 9);
                    }
                    else if (magIndex > 4)
                    {
                        magType = Magic.Type.Healings + (magIndex - 5);
                    }
                    else
                    {
                        magType = Magic.Type.Slash + magIndex;
                    }

                    ms.dataobj.learnMagic(magType);
                    ms.dataobj.learnMagic(magType);
                    ms.dataobj.learnMagic(magType);
                    ms.dataobj.learnMagic(magType);
                    ms.dataobj.learnMagic(magType);
                }
                
                ms.dataobj.feedAttr(1f, false);
                
                GameData.instance.addCustomer(ms.dataobj);

                ms.showSign();
                this.updateMonsterListDialogDisplay();
            }
        }

        Utils.clearAllTempObjects();
        this.clearIndicators();
        this.hideTargetedMask();
    }

    /// <summary>
    /// Debug display of 30 monster types in 5 columns over a dark mask at order 30000, monsters at
    /// 30001, all in the pose chosen by testingIndex modulo 5.
    /// </summary>
    private void testingMonsterAnimation(bool bCloser = false)
    {
        this.toolbar.gameObject.SetActive(false);

        int minOrder = 30000;

        if (this.testingMonsterList.Count == 0)
        {
            Sprite sprite = Utils.getSpriteFromSheet("white_block");
            GameObject mask = Utils.createSpriteGameObject(sprite);
            mask.name = "Temp Mask";
            mask.transform.localScale = new Vector2(30f, 30f);
            Utils.setColor(mask, new Color32((byte)0, (byte)0, (byte)0, (byte)200));
            Utils.setSortingOrder(mask, minOrder);
            
            float yAxis = 1.5f;
            for (int i = 0; i < 30; i++) 
            {
                Monster m = Monster.getInstance((Monster.Type)(i+1), 1, true, false);
                MonsterSprite ms = this.generateMonster(m);
                Destroy(ms.GetComponent<PolyNavAgent>());
                
                // Index 7 is column 2, row 1: x -2 + 2 (or 0.8 when closer) and y -5 + 1.5.
                float xPos = -2f + (i % 5) * ((bCloser) ? 0.4f : 1f); // append offset
                float yPos = -5f + (i / 5) * yAxis; // append offset
                ms.transform.position = new Vector2(xPos, yPos);
                ms.deactivate();

                this.testingMonsterList.Add(ms);
            }

            // Orders are applied again after 0.1 s, once the sprites are set up.
            Utils.delayProcess(0.1f, delegate() 
                {
                    foreach (MonsterSprite ms in this.testingMonsterList)
                    {
                        ms.setSortingOrder(minOrder + 1);
                    }
                });
        }

        foreach (MonsterSprite ms in this.testingMonsterList)
        {
            switch (this.testingIndex % 5)
            {
                case 0: ms.take(); break;
                case 1: ms.walk(); break;
                case 2: ms.idle(); break;
                case 3: ms.die(false); break;
                case 4: ms.stand(); break;
            }
            ms.setSortingOrder(minOrder + 1);
        }
    }

    /// <summary>
    /// Starts the thief tutorial once after all tutorials, marking its tip count; returns false
    /// during an event.
    /// </summary>
    public bool showThiefTutorial()
    {
        if (this.isProcessingEvent())
        {
            return false;
        }
        else if (Tutorial.isFinishedAll() && !this.tutorial.isThiefTutorial())
        {
            int stateCode = Tutorial.THIEF_TUTORIAL_STATE;
            String tipKey = Tutorial.getTipKey(stateCode);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0)
            {
                GameData.instance.increaseTipCount(tipKey, 99);
                this.tutorial.start(stateCode, 1f);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only checks; tick marks the tip count when the tutorial starts.
    /// </summary>
    public bool shouldShowRichmanTutorial()
    {
        if (this.isProcessingEvent())
        {
            return false;
        }
        else if (Tutorial.isFinishedAll() && !this.tutorial.isRichmanTutorial())
        {
            int stateCode = Tutorial.RICHMAN_TUTORIAL_STATE;
            String tipKey = Tutorial.getTipKey(stateCode);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps equipment types to their tutorial states; other types give 0.
    /// </summary>
    private int getEquipmentTutorialState(Equipment.Type eqType)
    {
        int stateCode = 0;
        switch (eqType)
        {
            case Equipment.Type.Decomposer:
                stateCode = Tutorial.DECOMPOSER_TUTORIAL_STATE;
                break;
            case Equipment.Type.Repairer:
                stateCode = Tutorial.REPAIRER_TUTORIAL_STATE;
                break;
            case Equipment.Type.Enchanter:
                stateCode = Tutorial.ENCHANTER_TUTORIAL_STATE;
                break;
            case Equipment.Type.Transformer:
                stateCode = Tutorial.TRANSFORMER_TUTORIAL_STATE;
                break;
            case Equipment.Type.OperatingTable:
                stateCode = Tutorial.OPERATING_TABLE_TUTORIAL_STATE;
                break;
        }
        return stateCode;
    }

    /// <summary>
    /// Starts an equipment's tutorial once, only after all tutorials and when that equipment is
    /// placed.
    /// </summary>
    public bool showEquipmentTutorial(Equipment.Type eqType)
    {
        if (this.isProcessingEvent())
        {
            return false;
        }

        EquipmentSprite eqs = this.getTargetEquipmentSprite(eqType);
        if (Tutorial.isFinishedAll() && eqType != Equipment.Type.Unknown && eqs != null)
        {
            int stateCode = this.getEquipmentTutorialState(eqType);
            String tipKey = Tutorial.getTipKey(stateCode);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0)
            {
                GameData.instance.increaseTipCount(tipKey, 99);
                this.tutorial.start(stateCode, 0f);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts the close-shop tutorial once at or above the required player level.
    /// </summary>
    public bool showCloseShopTutorial()
    {
        if (this.isProcessingEvent())
        {
            return false;
        }

        if (Tutorial.isFinishedAll() && !this.tutorial.isCloseShopTutorial())
        {
            int level = GameData.instance.getPlayerLevel();
            int stateCode = Tutorial.CLOSE_SHOP_TUTORIAL_STATE;

            String tipKey = Tutorial.getTipKey(stateCode);
            int count = GameData.instance.getTipCount(tipKey);
            if (count == 0 && level >= Const.TL_TUTORIAL_CLOSE_SHOP)
            {
                GameData.instance.increaseTipCount(tipKey, 99);
                this.tutorial.start(stateCode, 0f);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With stash room, moves a rack item to the stash, optionally redrawing and reopening the rack
    /// list. Returns true whenever the stash has room, including when the item had no rack.
    /// </summary>
    public bool arrangeItemIntoStash(Item item, bool bNotify = false)
    {
        if (GameData.instance.isAbleToPutStashItem())
        {
            if (item.rack != null)
            {
                RackSprite rs = this.findRackSpriteByData(item.rack);

                // move item back to stash
                item.rack.removeItem(item);
                item.rack = null;
                GameData.instance.addStashItem(item);

                if (bNotify)
                {
                    if (rs != null)
                    {
                        rs.updateDisplay();
                        this.showItemListDlg(rs);
                    }
                    SoundManager.play("something_dropped", 0f, false);
                }
            }
            else
            {
                this.logWarning("cannot move item from a container!");

                if (bNotify)
                {
                    SoundManager.playError();
                }
            }
            return true;
        }
        else
        {
            if (bNotify)
            {
                this.growl("S_GROWL_DEPOSITORY_IS_FULL");
                SoundManager.playError();
            }
        }
        return false;
    }
    
    /// <summary>
    /// Moves a stash item to a random capable rack of its kind; returns false with an optional
    /// growl when none fits.
    /// </summary>
    public bool arrangeItemIntoRack(Item item, bool bNotify = false)
    {
        RackSprite rs = this.getARandomRack(item.kind, true);
        if (rs != null)
        {
            GameData.instance.removeStashItem(item);
            rs.addItem(item);

            if (bNotify)
            {
                rs.updateDisplay();
                this.showStashItemListDlg();
                SoundManager.play("something_dropped", 0f, false);
            }
            return true;
        }
        else
        {
            if (bNotify)
            {
                this.growl("S_GROWL_NO_SUITABLE_RACK_EXISTED");
                SoundManager.playError();
            }
        }
        return false;
    }

    /// <summary>
    /// Debug setup: ends the promotion, unlocks and learns random types, spawns a customer, raises
    /// a familiarity, and puts a low-durability helm and axe with ExtraExp on the first racks of
    /// each kind.
    /// </summary>
    protected override void testing()
    {
        base.testing();

        Utils.clearAllTempObjects();

        GameData.instance.remainPromotionTime = 0;
        
        Monster.Type mType = Monster.getRandomMonsterType();
        GameData.instance.unlockCreatureType(mType);

        Weapon.Type wType = Weapon.getRandomType();
        int wLv = Utils.randomIntWithin(2, 10);
        GameData.instance.learnWeaponPrototype(wType, wLv);

        Armor.Type aType = Armor.getRandomType();
        int aLv = Utils.randomIntWithin(2, 10);
        GameData.instance.learnArmorPrototype(aType, aLv);

        Potion.Type pType = Potion.getRandomType();
        int pLv = Utils.randomIntWithin(2, 5);
        GameData.instance.learnPotionPrototype(pType, pLv);

        this.generateMonster(); // random newly monster

        Item.Kind itKind = (Utils.chance(50))? Item.Kind.Weapon : Item.Kind.Armor;
        GameData.instance.increasePrototypeFamiliar(itKind, 2, 1);

        List<RackSprite> racks = this.getRacks(Item.Kind.Armor);
        if (racks != null)
        {
            if (racks.Count > 0)
            {
                Armor am = Armor.getInstance(Armor.Type.Helm, 10, Item.Quality.Normal, true);
                am.feedNewAttr(ItemAttr.Type.ExtraExp);
                am.durability = Utils.randomIntWithin(10, 50);
                RackSprite rs = racks[0];
                rs.addItem(am);
                rs.updateDisplay();
            }
        }

        racks = this.getRacks(Item.Kind.Weapon);
        if (racks != null)
        {
            if (racks.Count > 0)
            {
                Weapon wp = Weapon.getInstance(Weapon.Type.Axe, 7, Item.Quality.Normal, true);
                wp.feedNewAttr(ItemAttr.Type.ExtraExp);
                wp.durability = Utils.randomIntWithin(10, 50);
                RackSprite rs = racks[0];
                rs.addItem(wp);
                rs.updateDisplay();
            }
        }

        Sprite sprite = Utils.getSpriteFromSheet("icon_change_face");
        player.showWaitingResponse(sprite);
    }

    /// <summary>
    /// Opens the drawing dialog for the first stored customer.
    /// </summary>
    private void testing2()
    {
        List<Monster> allCustomers = GameData.instance.getCustomers();
        if (allCustomers.Count > 0)
        {
            Monster m = allCustomers[0];
            this.showDrawMonsterDialog(m);
        }
    }
    
    /// <summary>
    /// Debug: raises every shop item's extra attribute by 0.1, then clears unlocked attribute types
    /// and tip counts and marks every tip triggered.
    /// </summary>
    private void testing3()
    {
        List<Item> items = GameData.instance.getAllShopItems(false);

        foreach (Item item in items)
        {
            item.increaseExtraAttr(0.1f);
        }

        this.showItems();

        GameData.instance.clearUnlockedItemAttrTypes();
        GameData.instance.clearTipCount();
        Tutorial.setAllTipTriggered();
    }

    private void testing_resetDataForPlayer()
    {
    }
}
