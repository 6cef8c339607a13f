/*
 * Runs a tabbed options menu in which one tab's panel is active and tinted as selected while the
 * others are hidden. Focus moves between the tab headers and the controls of the active panel.
 * Each frame, Update checks whether focus sits on a tab header and handles the back input. It also
 * moves focus into the panel on accept or right, and cycles through tabs with the bumper buttons.
 * The current tab is kept in lastTab, so Show reopens it. InitTabMenu lets other menus take their
 * option parent and placement from this menu's tab position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TabsMenu : Singleton<TabsMenu>
{
    public PlayerInteraction    defaultFocus;

    public GameObject[]         tabOptions;
    public PlayerInteraction[]  tabInteractions;
    public SpriteRenderer[]     tabSprites;

    /// <summary>
    /// True while key focus is on something other than a tab header; it is recomputed at the start
    /// of every Update.
    /// </summary>
    bool isInSubMenu = false;

    public Transform    tabPosition;
    public Color        tabTint;
    public Color        tabTintSelected;

    protected override void OnAwake()
    {
        Debug.Log("Initialize menu tabs.");
        
        // In any scene whose name does not contain "Main", the menu starts on tab 0 and hidden.
        if (!SceneManager.GetActiveScene().name.Contains("Main"))
        {
            ShowTab0();
            Hide();
        }
    }

    public void Show()
    {
        // Reset first points focus at defaultFocus, then ShowTab moves it to the header of the
        // remembered tab.
        Reset();

        ShowTab(lastTab);

        gameObject.SetActive(true);
    }

    public bool IsShowing()
    {
        return gameObject.activeSelf;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void HideAndShowMain()
    {
        Hide();
        if (Singleton<MainMenu>.instance != null)
            Singleton<MainMenu>.instance.Show();
    }

    /// <summary>
    /// Index of the most recently shown tab. It starts at 0 and keeps its value across Hide and
    /// Show.
    /// </summary>
    int lastTab = 0;

    public void ShowTab(int index)
    {
        lastTab = index;

        // The index must be valid in tabInteractions, tabOptions and tabSprites alike, because the
        // loop reads tabSprites for every entry of tabOptions.
        Singleton<MenuNavigation>.instance.focusElement = tabInteractions[index];
		MenuNavigation.keyFocus = tabInteractions[index];
        
        for (int i = 0; i < tabOptions.Length; i++)
        {
            if (i == index)
            {
                tabOptions[i].SetActive(true);  // Show options tab.
                tabSprites[i].color = tabTintSelected;
            }
            else
            {
                tabOptions[i].SetActive(false); // Hide other tabs.
                tabSprites[i].color = tabTint;
            }
        }
    }

    public void ShowTab0() { ShowTab(0); }
    public void ShowTab1() { ShowTab(1); }
    public void ShowTab2() { ShowTab(2); }
    public void ShowTab3() { ShowTab(3); }
    public void ShowTab4() { ShowTab(4); }
    public void ShowTab5() { ShowTab(5); }
    public void ShowTab6() {
        ShowTab(6);
        // Tab 6 also tells VRMenu to refresh its VR tab.
        Singleton<VRMenu>.instance.shouldUpdateVRTab = true;
    }

    private void Reset()
    {
        isInSubMenu = false;
        Singleton<MenuNavigation>.instance.focusElement = defaultFocus;
		MenuNavigation.keyFocus = defaultFocus;
        // defaultFocus gets priority 2 here and is set to 0 once focus enters a panel.
        defaultFocus.native.priority = 2;
    }

    public void Update()
    {
        isInSubMenu = true;
        for (int i = 0; i < tabInteractions.Length; i++)
            if (tabInteractions[i] == MenuNavigation.keyFocus)
                isInSubMenu = false;
        
        if (MenuNavigation.GetMenuBackButtonDown())
        {
            // Inside a panel, back returns focus to the current tab header. Escape, or back from a
            // header, always leaves to the main menu.
            if (isInSubMenu && !Input.GetKeyDown(KeyCode.Escape))    // Windows back key quits the application
            {
                ShowTab(lastTab);
            }
            else
            {
                HideAndShowMain();
            }
        }
            
        bool left, right, up, down;
        MenuNavigation.GetNavigation(out left, out right, out up, out down);

        if (MenuNavigation.GetMenuAcceptButtonDown() || right)
        {
            // To enter a panel, the loop finds the active panel and the control in it marked as
            // default focus.
            if (!isInSubMenu)
            for (int i = 0; i < tabOptions.Length; i++)
            {
                if (tabOptions[i].activeSelf)
                {
                    PlayerInteraction[] interactions = tabOptions[i].GetComponentsInChildren<PlayerInteraction>();
                    for (int t = 0; t < interactions.Length; t++)
                    {
                        if (interactions[t].native.isDefaultFocus)
                        {
                            PlayerInteraction pi = interactions[t];

                            // If that control can't be selected, its left and then right neighbour
                            // is tried. If that also fails, its down and then up neighbour is
                            // taken without a selectable check, and as a last resort the control
                            // itself.
                            if (!pi.selectable)
                            {
                                pi = pi.native.naviNextLeft ?? pi.native.naviNextRight;
                                if (pi == null || !pi.selectable)
                                {
                                    pi = interactions[t].native.naviNextDown ?? interactions[t].native.naviNextUp;
                                    if (pi == null)
                                        pi = interactions[t];
                                }
                            }

                            Singleton<MenuNavigation>.instance.focusElement = pi;
                            MenuNavigation.keyFocus = pi;
                            isInSubMenu = true;

                            defaultFocus.native.priority = 0;
                            break;
                        }
                    }
                    // Only the first active panel is searched, whether or not it had a
                    // default-focus control.
                    break;
                }
            }
        }

        // Bumper cycling is skipped while cInput is scanning or InputMenu.wasScanning is set.
        if (!InputMenu.wasScanning && !cInput.scanning)
        {
            // Go to next tab
            if (cInput.GetButtonDown("MenuBumperRight"))
            {
                isInSubMenu = false;

                // With 7 headers, going right from tab 6 gives 7, which wraps to 0.
                int newTab = lastTab + 1;
                if (newTab >= tabInteractions.Length)
                    newTab = 0;

                ShowTab(newTab);
            }
            // Go previous tab
            else if (cInput.GetButtonDown("MenuBumperLeft"))
            {
                isInSubMenu = false;
                                
                // Going left from tab 0 gives -1, which wraps to the last header.
                int newTab = lastTab - 1;
                if (newTab < 0)
                    newTab = tabInteractions.Length - 1;

                ShowTab(newTab);
            }
        }
    }

    /// <summary>
    /// Moves the menu to this menu's tabPosition and uses its first child as the option parent. It
    /// returns that child's local position as the starting layout cursor. The menu must have a
    /// child, and TabsMenu.instance must exist.
    /// </summary>
    public static void InitTabMenu(Transform menu, ref Transform optionParent, ref Vector3 elementPosition)
    {
        // Initialize TabMenu
        optionParent                = menu.GetChild(0);
        menu.position               = TabsMenu.instance.tabPosition.position;
        elementPosition             = optionParent.localPosition;
    }
}
