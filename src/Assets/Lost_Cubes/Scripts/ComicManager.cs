/*
 * Shows a world's opening or ending comic, one prefab page per asset bundle named in that world's
 * string array. PlayOpening and PlayEnding pick the array by Main.inst.worldData.worldId and load
 * page 0 through LoadComic, setting GS_COMIC in Main.inst.gameState. Update feeds touches or the
 * mouse to ProcessInput, which finishes running panel transitions before Next may turn the page.
 * After the last page, an opening hands over to story mode, while an ending fades its panels and
 * Update destroys the emptied page and notifies Main.
 */
using UnityEngine;
using System.Collections;

public class ComicManager : MonoBehaviour {

    public static ComicManager inst;

    //Opening and ending comics for each world
    public string[] openingWorld1;
    public string[] endingWorld1;

    public string[] openingWorld2;
    public string[] endingWorld2;

    public string[] openingWorld3;
    public string[] endingWorld3;

    public string[] openingWorld4;
    public string[] endingWorld4;

    public string[] openingWorld5;
    public string[] endingWorld5;

    public string[] openingWorld6;
    public string[] endingWorld6;

    public string[] openingWorld7;
    public string[] endingWorld7;

    public string[] openingWorld8;
    public string[] endingWorld8;

    public string[] openingWorld9;
    public string[] endingWorld9;

    public string[] openingWorld10;
    public string[] endingWorld10;

    /// <summary>
    /// Root of the page on screen; it is null between pages and after a sequence ends.
    /// </summary>
    private Transform comic;
    private int comicPage;
    /// <summary>
    /// Bundle names of the running sequence; isActive treats null as no sequence.
    /// </summary>
    private string[] currentComic;
    /// <summary>
    /// Child count read after loading; the loops take a Transition from each of these children.
    /// </summary>
    private int panelCount;

    private bool isOpeningSeq, isFadingOut, isLoading;
    private Button buttonNext;

    void Awake()
    {
        inst = this;
    }

    /// <summary>
    /// Runs only when userInfo.gameId is 0 or less. worldId 0-9 picks openingWorld1-10; any other
    /// id or an empty array returns false and leaves the board alone.
    /// </summary>
    public bool PlayOpening()
    {
        if (Main.inst.userInfo.gameId > 0)
        {
            currentComic = null;
            return false;
        }

        switch (Main.inst.worldData.worldId)
        {
            case 0:
                currentComic = openingWorld1;
                break;

            case 1:
                currentComic = openingWorld2;
                break;

            case 2:
                currentComic = openingWorld3;
                break;

            case 3:
                currentComic = openingWorld4;
                break;

            case 4:
                currentComic = openingWorld5;
                break;

            case 5:
                currentComic = openingWorld6;
                break;

            case 6:
                currentComic = openingWorld7;
                break;

            case 7:
                currentComic = openingWorld8;
                break;

            case 8:
                currentComic = openingWorld9;
                break;

            case 9:
                currentComic = openingWorld10;
                break;

            default:
                currentComic = null;
                break;
        }

        if(currentComic != null && currentComic.Length > 0)
        {
            comicPage = 0;
            isOpeningSeq = true;
            Utils.LogWarning("ComicManager: PlayOpening() ");
            Play(true);
            Utils.LogWarning("ComicManager: PlayOpening() : Done");

            // The board stays off while the opening shows; Despawn regenerates it and sets
            // boardReady again.
            BoardManager.inst.isActive = false;
            Main.inst.boardReady = false;
            return true;
        }
        else
        {
            currentComic = null;
            return false;
        }
    }

    /// <summary>
    /// PlayEnding checks only the cleared count, while this also excludes unlimited-level worlds.
    /// </summary>
    public bool ShouldPlayEnding()
    {
		return (Main.inst.userInfo.currentStoryWorldData.totalStoryClearedLevels >= Main.inst.worldData.levelCount && !Main.inst.worldData.isUnlimitedLevel); 
    }

    public bool PlayEnding()
    {
		if (Main.inst.userInfo.currentStoryWorldData.totalStoryClearedLevels < Main.inst.worldData.levelCount)
		{
			return false;
		}
        switch (Main.inst.worldData.worldId)
        {
            case 0:
                currentComic = endingWorld1;
                break;

            case 1:
                currentComic = endingWorld2;
                break;

            case 2:
                currentComic = endingWorld3;
                break;

            case 3:
                currentComic = endingWorld4;
                break;

            case 4:
                currentComic = endingWorld5;
                break;

            case 5:
                currentComic = endingWorld6;
                break;

            case 6:
                currentComic = endingWorld7;
                break;

            case 7:
                currentComic = endingWorld8;
                break;

            case 8:
                currentComic = endingWorld9;
                break;

            case 9:
                currentComic = endingWorld10;
                break;

            default:
                currentComic = null;
                break;
        }

        if (currentComic != null && currentComic.Length > 0)
        {
            comicPage = 0;
            isOpeningSeq = false;
            Play(true);
            return true;
        }
        else
        {
            currentComic = null;
            return false;
        }
    }

    /// <summary>
    /// showLoader defaults to false, so only a sequence's first page shows the bundle loader.
    /// </summary>
    void Play(bool showLoader = false)
    {
        StartCoroutine(LoadComic(currentComic[comicPage], showLoader));
    }

    /// <summary>
    /// Polls each frame until the bundle is ready, then the asset of the same name. isLoading keeps
    /// isActive true during this wait.
    /// </summary>
    IEnumerator LoadComic(string bundleName, bool showLoader)
    {
        isLoading = true;
        Main.inst.gameState |= Main.GS_COMIC;

        //Load the bundle
        string assetName = bundleName;
        AssetBundleManager.inst.LoadAssetBundleAsync(bundleName, showLoader, myAsyncLoadingPercent:0.75f);
        while(!(AssetBundleManager.inst.IsAssetBundleLoaded(bundleName)))
        {
            yield return 0;
        }

        AssetBundleManager.inst.RequestAssetAsync(bundleName, assetName);
        while(!(AssetBundleManager.inst.IsRequestedAssetReady(bundleName, assetName)))
        {
            yield return 0;
        }

        //Instantiate the comic prefab
        comic = AssetBundleManager.inst.Instantiate(bundleName, assetName, parentTransform:true);
        Utils.LogWarning("AssetBundleManager.inst.GetAssete("+bundleName+") Done" );
        
        
        // An opening page sits at screen centre at depth 100; an ending is offset by the camera's
        // y and placed 0.4 past its z.
        Vector3 pos = new Vector3(Screen.width * 0.5f, (Screen.height * 0.5f)+(isOpeningSeq? 0 : Main.inst.camera.transform.position.y), isOpeningSeq? 100 : Main.inst.camera.transform.position.z + 0.4f);
        comic.position = pos;

        comic.localScale = new Vector3(Main.APP_SCALE, Main.APP_SCALE, 1);

        buttonNext = comic.FindChild("Button").gameObject.GetComponent<Button>();
        buttonNext.Init();
        Utils.LogWarning("buttonNext.Init() : Done" );
        
        // The next button goes to the right screen edge. On 16:9 screens it is raised 100 *
        // APP_SCALE above the camera's y; otherwise it sits at the camera's y. It is 0.5 (opening)
        // or 0.1 (ending) in front of the page.
        pos.x = Screen.width;

        if (Device.aspectRatio == ASPECT_RATIO.RATIO16_9)
        {
            pos.y = ((100 * Main.APP_SCALE) + Main.inst.camera.transform.position.y);
        }
        else
        {
            pos.y = Main.inst.camera.transform.position.y;
        }
        pos.z -= (isOpeningSeq ? 0.5f : 0.1f);
        buttonNext.transform.position = pos;

        panelCount = comic.childCount;

        isLoading = false;
    }

    void Update()
    {

        if (comic != null)
        {
            if (!Application.isEditor)
            {
                // ProcessInput returns true for an ended touch, so at most one release is handled
                // per frame.
                foreach (Touch touch in Input.touches)
                {
                    if (ProcessInput(touch.phase == TouchPhase.Began, touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary, touch.phase == TouchPhase.Ended, touch.position))
                        break;
                }
            }
            else
            {
                ProcessInput(Input.GetMouseButtonDown(0), Input.GetMouseButton(0), Input.GetMouseButtonUp(0),Input.mousePosition);
            }

            // After Next starts the ending fade, the page is destroyed only once it has no
            // children left; then OnEndingComicFinished runs.
            if (isFadingOut && comic.childCount == 0)
            {
                Main.inst.gameState &= ~Main.GS_COMIC;
                                
                AssetBundleManager.inst.Destroy(comic, parentDestroy:false);
                comic = null;
                isFadingOut = false;

                Main.inst.OnEndingComicFinished();
            }
            bool isTransitionActive=false;
            // The back key first jumps any running panel transition to its end and turns the page
            // only when none was running.
            if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
            {
                Utils.LogWarning("ComicManager.Update :Press Back Button");
                for (int i=0; i<panelCount; i++)
                {
                    Transition t = comic.GetChild(i).GetComponent<Transition>();
                    if (t.isActive)
                    { 
                        t.JumpToFinish();
                        isTransitionActive = true;
                    }
                }
                if(!isTransitionActive)
                {
                    Utils.LogWarning("ComicManager.Update :Press Back Button transitionActive==False");
                    Next();
                }
            }
        }
    }
    /// <summary>
    /// Forces garbage collection and unloads unused assets only while a page is loaded.
    /// </summary>
    public void ReceivedMemoryWarning(string msg)
    {
        Utils.LogWarning(msg);
        if (comic != null)
        {
            Utils.GCCollect();
            Resources.UnloadUnusedAssets();
        }

    }
    public bool isActive
    {
        get
        {
            return (currentComic != null || isLoading);
        }
    }

    bool ProcessInput(bool pressed, bool hold, bool released, Vector2 inputPosition)
    {
        //Check if the click/touches were routed to the Comic
        Ray ray = Main.inst.camera.camera.ScreenPointToRay(new Vector3(inputPosition.x, inputPosition.y, 0));

        bool transitionActive = false;
        // On release, running transitions are finished instead of advancing. Otherwise any release
        // advances, because the trailing "|| released" holds whether or not the button was hit,
        // though the button still sees the release first.
        if (released && !isFadingOut)
        {
            for (int i = 0; i < panelCount; i++)
            {
                Transition t = comic.GetChild(i).GetComponent<Transition>();
                if (t.isActive)
                { 
                    t.JumpToFinish();
                    transitionActive = true;
                }
            }

            if ((buttonNext != null && buttonNext.ProcessInput(pressed, hold, released, ray)) || released)
            {
                if (!transitionActive)
                    Next();
            }
        }
        else if (buttonNext != null)
        {
            buttonNext.ProcessInput(pressed, hold, released, ray);

            if (pressed)
            {
                for (int i = 0; i < panelCount; i++)
                {
                    Transition t = comic.GetChild(i).GetComponent<Transition>();
                    if (t.isActive)
                    { 
                        transitionActive = true;
                    }
                }
				//Only allow continue button to press down when panels are animated in
				if (!transitionActive)
                	buttonNext.Play("down");
            }
        }

        return released;
    }

    /// <summary>
    /// After the last page, an opening swaps GS_COMIC for GS_STORYMODE, despawns and starts story
    /// mode. An ending starts a FadeOut node on every panel and leaves the page for Update to
    /// remove.
    /// </summary>
    void Next()
    {
        comicPage++;

        //Play the next comic panel
        if (comicPage < currentComic.Length)
        {
            AssetBundleManager.inst.Destroy(comic, parentDestroy:false);
            comic = null;
            Play();
        }
        else if(isOpeningSeq)
        {
            currentComic = null;
            Main.inst.gameState &= ~Main.GS_COMIC;
            Main.inst.gameState |= Main.GS_STORYMODE;

            inst.Despawn();
            Main.inst.DoStartStoryMode(false);
        }
        else
        {
            for (int i = 0; i < panelCount; i++)
            {
                Transition t = comic.GetChild(i).GetComponent<Transition>();
                t.ActivateNode("FadeOut");
            }

            isFadingOut = true;
            // Cleared now, so isActive is false during the ending fade even though the page is
            // still shown.
            currentComic = null;
        }
    }

    /// <summary>
    /// Frees the page and unused assets, then rebuilds the board from the world's level scheme; the
    /// rebuild happens only when a page was loaded.
    /// </summary>
    public void Despawn()
    {
        if (comic != null)
        {
            AssetBundleManager.inst.Destroy(comic, parentDestroy:false);
            comic = null;
            Utils.GCCollect();
            Resources.UnloadUnusedAssets();

            TileManager.inst.GenerateBoard(LevelSchemeManager.GetBoardId(Main.inst.worldData.levelSchemeId), true);
            Main.inst.boardReady = true;
        }
        currentComic = null;
    }
}
