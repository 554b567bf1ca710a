/*
 * Draws the whole screen with immediate-mode GUI: a header, a navigation bar with a back button
 * and title, the current menu in a scroll view, and a footer. It owns one current menu at a time.
 * Whenever MainGui switches menus, it calls Unload on the old menu and Load on the new one, and it
 * falls back to the main menu when given null. The header and footer are loaded once in the
 * constructor and hold the status text that MainGui forwards through SetStatus and SetStatusError.
 */
using System;
using UnityEngine;
using AdColonyPubServices;

public class MenuWrapper : MenuBase
{
    /// <summary>
    /// Set by the constructor through SetCurrentMenu, which replaces null with _mainMenu.
    /// </summary>
    private MenuBase _currentMenu;
    private MenuBase _mainMenu;
    private HeaderMenu _headerMenu;
    private FooterMenu _footerMenu;
    private Vector2 _scrollPosition = Vector2.zero;
    /// <summary>
    /// A 1x1 white texture at 20% alpha, stretched to fill the navigation bar background.
    /// </summary>
    private Texture2D _navBackgroundTexture;

    public String status;
    public String statusError;

    public MenuWrapper()
    {
        _headerMenu = new HeaderMenu();
        _headerMenu.Load();

        _footerMenu = new FooterMenu();
        _footerMenu.Load();

        _mainMenu = new MainMenu();
        // The main menu is shown directly and not pushed on MainGui's stack, so it gets no back
        // button.
        SetCurrentMenu(_mainMenu);

        _navBackgroundTexture = MakeTex(1, 1, new Color(1, 1, 1, 0.2f));
    }

    /// <summary>
    /// If the same menu is passed again, it is still unloaded and then loaded.
    /// </summary>
    public void SetCurrentMenu(MenuBase menu)
    {
        if (_currentMenu != null)
        {
            _currentMenu.Unload();
            _currentMenu = null;
        }

        if (menu == null)
        {
            _currentMenu = _mainMenu;
        }
        else
        {
            _currentMenu = menu;
        }

        if (_currentMenu != null)
        {
            _currentMenu.Load();
        }
    }

    public void SetStatus(string status)
    {
        _headerMenu.status = status;
    }

    public void SetStatusError(string statusError)
    {
        _headerMenu.statusError = statusError;
    }

    // Elements

    private void Header()
    {
        _headerMenu.OnGuiCustom();
    }

    private void NavigationBar()
    {
        // The button is half a standard button height, and the bar is 1.5 times the button. A
        // buttonHeight of 80 gives a 40 by 40 button in a 60-tall bar.
        float buttonSize = buttonHeight * 0.5f;

        GUIStyle labelStyle = new GUIStyle(labelTextStyle);
        labelStyle.alignment = TextAnchor.MiddleCenter;
        labelStyle.fontSize = 24;

        GUIStyle navStyle = new GUIStyle();
        navStyle.normal.background = _navBackgroundTexture;
        navStyle.fixedHeight = buttonSize * 1.5f;

        GUILayout.Space(10);
        GUILayout.BeginHorizontal(navStyle);
        {
            if (MainGui.NavigationHierarchySize() > 0)
            {
                GUIStyle buttonStyle = new GUIStyle(GUI.skin.button);
                buttonStyle.fixedWidth = buttonSize;
                buttonStyle.fixedHeight = buttonSize;

                Color prevBackgroundColor = GUI.backgroundColor;
                GUI.backgroundColor = Color.red;

                if (GUILayout.Button("<=", buttonStyle))
                {
                    MainGui.AddLog("Cancel clicked");
                    // This only queues the pop, so the bar keeps showing the current menu until
                    // the next Update drains the queue.
                    MainGui.PopCurrentMenu();
                }
                GUI.backgroundColor = prevBackgroundColor;

                // Shifts the title left by half the button plus its padding, so the title stays
                // centred on the full bar width instead of on the space beside the button.
                labelStyle.contentOffset = new Vector2(-buttonSize / 2f - buttonStyle.padding.horizontal, 0);
            }

            GUILayout.Label(_currentMenu.Title(), labelStyle, GUILayout.ExpandWidth(true));
        }
        GUILayout.EndHorizontal();
        GUILayout.Space(10);
    }

    private void Content()
    {
        GUILayout.BeginVertical();
        {
            _currentMenu.OnGuiCustom();
        }
        GUILayout.EndVertical();
    }

    private void Footer()
    {
        _footerMenu.OnGuiCustom();
    }

    public override void OnGuiCustom()
    {
        // Everything drawn below is scaled by ScaleFactor, so layout sizes here are in unscaled
        // units.
        GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(ScaleFactor, ScaleFactor, 1));
        GUILayout.BeginArea(new Rect(0, 0, WindowWidth, WindowHeight));

        Header();

        NavigationBar();

        // Scroll on Drag
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                // The touch delta is in screen pixels, and dividing by ScaleFactor converts it to
                // GUI units. With ScaleFactor 2, a 30-pixel drag scrolls 15 units.
                _scrollPosition.y += Input.GetTouch(0).deltaPosition.y / ScaleFactor;
            }
        }
        _scrollPosition = GUILayout.BeginScrollView(_scrollPosition, GUILayout.MinWidth(mainWindowFullWidth), GUILayout.ExpandHeight(true));
        Content();
        GUILayout.EndScrollView();

        // Takes up the leftover height so the footer sits at the bottom of the area.
        GUILayout.FlexibleSpace();
        Footer();
        GUILayout.EndArea();
    }
}
