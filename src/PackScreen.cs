/*
 * Shows one purchasable bundle. When AllPacksScreen raises handleOpenPack, it turns the pack's
 * product IDs into sorted PackItem entries and displays them on a pool of cloned PackScreenItem
 * tiles. Prices arrive later from StoreManager; UpdateState then works out the savings percentage
 * and shows whether the content is already owned or a purchase is deferred. Buying goes through
 * StoreManager.RequestProductPayment, and transaction updates (subscribed only while enabled)
 * switch the buy button, status text and interaction lock. The grid and gamepad navigation are
 * rebuilt for landscape or portrait whenever the integer aspect ratio changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class PackScreen : MonoBehaviour
{
    /// <summary>
    /// Describes one entry of a pack, filled by ID from the vehicle or costume data sets; unlocked
    /// is re-evaluated on every read through the delegate chosen in the constructor.
    /// </summary>
    public class PackItem
    {
        /// <summary>
        /// Order matters: CreatePackContentList casts its outer loop index to this enum (0 Vehicle,
        /// 1 Costume, 2 Pack), PackScreenItem indexes itemTypes by it, and Show sorts by it so
        /// vehicles come before costumes and costumes before packs.
        /// </summary>
        public enum Type
        {
            Vehicle,
            Costume,
            Pack,
            Invalid
        }

        public Type type;
        public string ID;
        public string label;
        public string specialAbility;
        public int itemIndex;
        public int bonusCoins;
        public Sprite itemImage;
        /// <summary>
        /// Store price in micros. It stays -1 until a store query returns this ID, and UpdateState
        /// treats any value of 0 or less as unknown.
        /// </summary>
        public long price = -1;
        public bool unlocked { get { return IsUnlocked(); } }
        /// <summary>
        /// Assigned per type in the constructor.
        /// </summary>
        Func<bool> IsUnlocked;

        public PackItem(Type type, string ID)
        {
            this.type = type;
            this.ID = ID;

            switch(type)
            {
                case Type.Vehicle:
                    VehicleInfo vInfo = VehicleInfoSet.instance.GetData(ID);
                    itemIndex = vInfo.index;
                    label = vInfo.label;
                    specialAbility = vInfo.specialAbility.ToString();
                    bonusCoins = vInfo.bonusCoins;
                    itemImage = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, itemIndex, 256);
                    // The closure reads GameData each time, so a purchase made after this item was
                    // built shows up as unlocked.
                    IsUnlocked = () =>
                    {
                        return GameData.GetVehicleAvailable(itemIndex);
                    };
                break;
                case Type.Costume:
                    CostumeItemInfo cIInfo = CostumeInfoSet.instance.GetCostume(ID);
                    itemIndex = cIInfo.index;
                    label = cIInfo.label;
                    specialAbility = cIInfo.specialAbility.ToString();
                    bonusCoins = cIInfo.bonusCoins;
                    // A driver value of 0 selects the male costume preview; any other value
                    // selects the female one.
                    ItemPreviewSystem.ItemType itemType = cIInfo.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : 
                        ItemPreviewSystem.ItemType.FemaleCostume;
                    itemImage = ItemPreviewSystem.instance.CreateItemSprite(itemType, itemIndex, 256);
                    IsUnlocked = () =>
                    {
                        return GameData.GetCostumeAvailable(itemIndex);
                    };
                break;
                // Nested packs get only a label, so specialAbility, itemImage and itemIndex keep
                // their defaults (null, null, 0).
                case Type.Pack:
                    PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(ID);
                    label = pack.title;
                    // A nested pack never reports unlocked, so a pack containing one always counts
                    // as having locked content in UpdateState.
                    IsUnlocked = () =>
                    {
                        return false;
                    };
                break;
            }
        }
    }


    //= Menu ====================================================================

    AllPacksScreen allPacksScreen;

    //= Pack Content ============================================================

    // Variables that define what this window contains.
    public static int lastTheme = -1;

    /// <summary>
    /// One tile per slot, created once and sized to the largest pack; tiles beyond the current
    /// pack's content are deactivated, not destroyed.
    /// </summary>
    List<PackScreenItem> packContentTabs;

    UnityEngine.UI.Button backBtn, buyBtn;
    Text packName;
    Text priceText;
    Text savingsText;
    ScrollRect itemsView;
    GridLayoutGroup packGrid;
    /// <summary>
    /// The template tile's original size, captured in CreatePackContentTabs and kept as the fixed
    /// cell dimension when the grid is resized.
    /// </summary>
    Vector2 cellSize;
    Image bg, scrollViewBG, stubBorder, stubBG;
    /// <summary>
    /// Guards Setup so the button listeners and the static handleOpenPack subscription are added
    /// only once.
    /// </summary>
    bool setup = false;
    PurchasePacks.Pack currentPack;
    GameObject transactionStatus;
    Text transactionStatusText;

    /// <summary>
    /// True while a payment is in flight; it blocks the gamepad BACK close and keeps the canvas
    /// group non-interactive.
    /// </summary>
    bool isTransacting = false;
    /// <summary>
    /// Pack price in micros; -1 means unknown, which hides the buy button and savings text in
    /// ToggleTransactionStatusText.
    /// </summary>
    long packPrice = -1;

    /// <summary>
    /// Holds the last integer width / height ratio that was laid out, stored as a float.
    /// </summary>
    float lastAspect = 0;
    PackItem[] packContents;

    //===========================================================================


    //= Mono ====================================================================

    void Awake()
    {
        Setup();
    }

    /// <summary>
    /// Public and idempotent, so it can be called before Awake. It finds child widgets by fixed
    /// path names, so the prefab must keep "Back", "Buy/BG/Text", "Savings", "Header/Text",
    /// "TransactionStatus" and "BG".
    /// </summary>
    public void Setup()
    {
        if (setup) return;
        backBtn = transform.Find("Back").GetComponent<Button>();
        backBtn.onClick.AddListener(CloseScreen);

        buyBtn = transform.Find("Buy").GetComponent<Button>();
        buyBtn.onClick.AddListener(OnBuy);
        priceText = buyBtn.transform.Find("BG/Text").GetComponent<Text>();
        savingsText = transform.Find("Savings").GetComponent<Text>();

        packName = transform.Find("Header/Text").GetComponent<Text>();

        itemsView = GetComponentInChildren<ScrollRect>();
        packGrid = itemsView.content.GetComponent<GridLayoutGroup>();
        
        Transform ts = transform.Find("TransactionStatus");
        transactionStatus = ts.gameObject;
        transactionStatusText = ts.GetChild(0).GetComponent<Text>();
        transactionStatus.SetActive(false);

        bg = transform.Find("BG").GetComponent<Image>();
        // Passing true includes inactive objects, so the sibling AllPacksScreen is found even
        // while hidden; its largestPack sizes the tile pool.
        allPacksScreen = transform.parent.GetComponentInChildren<AllPacksScreen>(true);

        setup = true;
        // Static event: the subscription outlives disabling, which is how a hidden screen is
        // reopened. OnDestroy removes it.
        AllPacksScreen.handleOpenPack += HandleShowPack;
    }

    void OnEnable()
    {
        // Added on every enable and removed in OnDisable, so only a visible screen reacts to store
        // transactions.
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;

        Gamepad.SetFirstButtonForNavigation(backBtn);

        itemsView.horizontalNormalizedPosition = itemsView.verticalNormalizedPosition = 0;

        UpdateContentOrientation(true);
        isTransacting = false;
    }

    void UpdateContentOrientation(bool force = false)
    {
        // Integer division: 1920x1080 gives 1 and 1080x1920 gives 0, so only a change across a
        // whole-number ratio triggers a rebuild. Orientation itself is decided below by comparing
        // width and height; a square screen counts as portrait.
        int aspect = Screen.width / Screen.height;
        if(aspect == lastAspect && !force)
            return;

        if(Screen.width > Screen.height) // landscape
        {
            packGrid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            itemsView.horizontal = true;
            itemsView.vertical = false;
            StartCoroutine(RefreshContentView(true));
        }
        else // portrait
        {
            packGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            itemsView.horizontal = false;
            itemsView.vertical = true;
            StartCoroutine(RefreshContentView(false));
        }

        lastAspect = aspect;
    }

    IEnumerator RefreshContentView(bool isLandscape)
    {
        // Waits one frame before reading the viewport rect and the tile list.
        yield return null;
        itemsView.content.anchoredPosition = Vector2.zero;

        if(isLandscape)
        {
            // Landscape cells keep the template width and fill the viewport height minus 16; a
            // 400-unit-high viewport gives 384-unit cells.
            packGrid.cellSize = new Vector2(cellSize.x, 
                itemsView.viewport.rect.height - 16);
            itemsView.horizontalNormalizedPosition = 0;
        }
        else
        {
            packGrid.cellSize = new Vector2(itemsView.viewport.rect.width - 16,
                cellSize.y);
            // Portrait starts scrolled to the top (1); landscape starts at the left edge (0).
            itemsView.verticalNormalizedPosition = 1;
        }

        // Build navigation list
        {
            // The list runs back button, the content tiles, then buy button; the +2 capacity is
            // for back and buy.
            List<Button> navigationButtons = new List<Button>(packContentTabs.Count + 2);
            navigationButtons.Add(backBtn);
            // Clamped to packContents.Length so only tiles that show content are linked.
            for (int i = 0; i < Mathf.Min(packContentTabs.Count, packContents.Length); i++)
                navigationButtons.Add(packContentTabs[i].button);
            navigationButtons.Add(buyBtn);

            Navigation[] navigations = new Navigation[navigationButtons.Count];

            for (int i = 0; i < navigationButtons.Count; i++)
            {
                // Navigation is a struct, so these copies are edited and then written back to the
                // buttons in the last loop.
                navigations[i] = navigationButtons[i].navigation;
                navigations[i].mode = Navigation.Mode.Explicit;
            }

            // Landscape trace with back, tiles A and B, and buy (Count 4): back goes down to A, A
            // and B link left and right, both go down to buy and up to back, and buy goes up to A.
            // Portrait is a plain vertical chain: back, A, B, buy.
            for (int i = 0; i < navigationButtons.Count - 1; i++)
            {
                if(isLandscape)
                {
                    if (i < navigationButtons.Count - 2)
                    {
                        if(i == 0)
                        {
                            navigations[0].selectOnDown = navigationButtons[1];
                            navigations[1].selectOnUp = navigationButtons[0];
                        }
                        else
                        {
                            navigations[i].selectOnRight = navigationButtons[i + 1];
                            navigations[i + 1].selectOnLeft = navigationButtons[i];
                            navigations[i].selectOnDown = navigationButtons[navigationButtons.Count - 1];
                            navigations[i + 1].selectOnUp = navigationButtons[0];
                        }
                    }
                    else
                    {
                        navigations[i].selectOnDown = navigationButtons[navigationButtons.Count - 1];
                        navigations[i + 1].selectOnUp = navigationButtons[1];
                    }
                }
                else
                {
                    navigations[i].selectOnDown = navigationButtons[i + 1];
                    navigations[i + 1].selectOnUp = navigationButtons[i];
                }
            }

            for (int i = 0; i < navigationButtons.Count; i++)
                navigationButtons[i].navigation = navigations[i];
        }
    }

    /// <summary>
    /// Clears per-showing state, so the buy button stays hidden until a new price and state are set
    /// by Show and UpdateState.
    /// </summary>
    void OnDisable()
    {
        if(buyBtn)
            buyBtn.gameObject.SetActive(false);

        if(savingsText)
            savingsText.text = String.Empty;

        packPrice = -1;

        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
        isTransacting = false;
        // Reset after CloseScreen has used it, so a later close does not reopen a stale map theme.
        lastTheme = -1;
    }

    void OnDestroy()
    {
        AllPacksScreen.handleOpenPack -= HandleShowPack;
    }


    void Update()
    {
        // Polled every frame to catch rotation or window resizes.
        UpdateContentOrientation();

        if (!isTransacting && Gamepad.GetButtonDown(Gamepad.Button.BACK))
        {
            CloseScreen();
        }
    }

    /// <summary>
    /// While a gamepad is in use and a tile has focus near the edge of the view, the view scrolls
    /// toward that tile in small steps each fixed tick.
    /// </summary>
    void FixedUpdate()
    {
        if(Gamepad.UsingGamepad())
        {
            PackScreenItem item = Gamepad.GetCurrentlySelected().GetComponent<PackScreenItem>();
            if(null != item)
            {

                if(Screen.width > Screen.height) // landscape
                {
                    // Step size is 2000 units per second in landscape and 1000 in portrait; at a
                    // 0.02 s fixed step that is 40 and 20 units.
                    float scrollOffset = Time.fixedDeltaTime * 2000;
                    float offsetToMove = 0.45f;
                    // Scrolls left when the tile's screen x is below 45% of the width and the view
                    // is not already at 0; scrolls right when it is above 55% and the view is
                    // below 1.
                    if(item.transform.position.x < Screen.width * offsetToMove && itemsView.horizontalNormalizedPosition > 0)
                    {
                        float viewpos = itemsView.horizontalNormalizedPosition * itemsView.content.rect.width;
                        float destPos = viewpos - scrollOffset;
                        // The step is converted to normalized units by dividing by content width,
                        // and the view moves 75% of the way there. Example: width 2000, position
                        // 0.5, step 40 gives a target of 0.48 and a new position of 0.485.
                        itemsView.horizontalNormalizedPosition = Mathf.Lerp(itemsView.horizontalNormalizedPosition, destPos / itemsView.content.rect.width, 0.75f);
                    }
                    else if(item.transform.position.x > Screen.width * (1f - offsetToMove) && itemsView.horizontalNormalizedPosition < 1)
                    {
                        float viewpos = itemsView.horizontalNormalizedPosition * itemsView.content.rect.width;
                        float destPos = viewpos + scrollOffset;
                        itemsView.horizontalNormalizedPosition = Mathf.Lerp(itemsView.horizontalNormalizedPosition, destPos / itemsView.content.rect.width, 0.75f);
                    }
                }
                else //portrait
                {
                    float scrollOffset = Time.fixedDeltaTime * 1000;
                    float offsetToMove = 0.45f;
                    // Screen y grows upward, so a tile in the lower 45% moves the normalized
                    // position toward 0, which is the bottom of a ScrollRect.
                    if(item.transform.position.y < Screen.height * offsetToMove && itemsView.verticalNormalizedPosition > 0)
                    {

                        float viewpos = itemsView.verticalNormalizedPosition * itemsView.content.rect.height;
                        float destPos = viewpos - scrollOffset;
                        itemsView.verticalNormalizedPosition = Mathf.Lerp(itemsView.verticalNormalizedPosition, destPos / itemsView.content.rect.height, 0.75f);
                    }
                    else if(item.transform.position.y > Screen.height * (1f - offsetToMove) && itemsView.verticalNormalizedPosition < 1)
                    {
                        float viewpos = itemsView.verticalNormalizedPosition * itemsView.content.rect.height;
                        float destPos = viewpos + scrollOffset;
                        itemsView.verticalNormalizedPosition = Mathf.Lerp(itemsView.verticalNormalizedPosition, destPos / itemsView.content.rect.height, 0.75f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Static flag set in HandleShowPack and cleared in CloseScreen.
    /// </summary>
    public static bool activeInstance;
    /// <summary>
    /// Handler for AllPacksScreen.handleOpenPack; the string is a pack product ID resolved in Show.
    /// </summary>
    public void HandleShowPack(string path)
    {
        gameObject.SetActive(true);
        activeInstance = true;
        Show(path);
    }
    
    //===========================================================================


    public void Show(string path)
    {
        PurchasePacks.Pack _pack = PurchasePacks.GetPackFromPackProductID(path);
        Show(_pack);
    }

    /// <summary>
    /// Binds the screen to a pack. UpdateState runs at once with whatever prices are already known,
    /// and again when the store callback delivers prices.
    /// </summary>
    public void Show(PurchasePacks.Pack pack)
    {
        currentPack = pack;
        packName.text = currentPack.title;

        // Tiles are created lazily on the first Show, sized to allPacksScreen.largestPack; a pack
        // with more contents shows only as many items as there are tiles.
        if(packContentTabs == null)
            CreatePackContentTabs(allPacksScreen.largestPack);

        packContents = CreatePackContentList(currentPack.productIDs);
        // Sorts by type first, then puts special vehicles before others and premium costumes
        // before others, by comparing y against x. Example: premium x against non-premium y gives
        // false.CompareTo(true) = -1, so x comes first. Array.Sort is not stable, so equal items
        // may reorder.
        Array.Sort(packContents, (PackItem x, PackItem y) =>
        {
            if(x.type == y.type)
            {   
                int res = 0;
                switch(x.type)
                {
                    case PackItem.Type.Vehicle:
                    {
                        VehicleInfo vix = VehicleInfoSet.instance.GetData(x.ID);
                        VehicleInfo viy = VehicleInfoSet.instance.GetData(y.ID);
                        res = viy.special.CompareTo(vix.special);
                    }
                    break;
                    case PackItem.Type.Costume:
                    {
                        CostumeItemInfo cx = CostumeInfoSet.instance.GetCostume(x.ID);
                        CostumeItemInfo cy = CostumeInfoSet.instance.GetCostume(y.ID);
                        res = cy.premium.CompareTo(cx.premium);
                    }
                    break;
                }
                return res;
            }
            return x.type.CompareTo(y.type);
        });

        for(int i = 0; i < packContentTabs.Count; i++)
        {
            packContentTabs[i].gameObject.SetActive(i < packContents.Length);
            if(!packContentTabs[i].gameObject.activeSelf) continue;
            
            int boundIndex = i;
            packContentTabs[i].Show(packContents[boundIndex], GetPackContentItemClickHandler(packContents[boundIndex]));
        }

        for(int i = 0; i < packContentTabs.Count; i++)
        {
            if(i > currentPack.productIDs.Length)
            {
                packContentTabs[i].gameObject.SetActive(false);
            }
        }

        itemsView.horizontalNormalizedPosition =  itemsView.verticalNormalizedPosition = 0;

        UpdateContentOrientation(false);

        // The pack ID goes first, followed by every content ID, so one query returns both the
        // bundle price and the individual prices used for the savings figure.
        List<string> productIds = new List<string>(packContents.Length + 1);
        productIds.Add(pack.productID);
        productIds.AddRange(Array.ConvertAll(packContents, (p) => { return p.ID; } ));

        StoreManager.GetStoreProducts(productIds.ToArray(), (Dictionary<string, StoreProduct> products) =>
        {
            // Unity's overloaded == is true for a destroyed object, so a callback that arrives
            // after the screen is destroyed does nothing.
            if(this == null)
                return;

            for(int i = 0; i < packContents.Length; i++)
            {
                string productID = packContents[i].ID;
                if(products.ContainsKey(productID))
                {
                    // Content IDs missing from the result keep a price of -1, which hides the
                    // savings text in UpdateState.
                    packContents[i].price = products[productID].priceAmountMicros;
                }
            }
            if(products.ContainsKey(pack.productID))
            {
                packPrice = products[pack.productID].priceAmountMicros;
                // Shows the store's formatted price string; the micros value is kept separately
                // for arithmetic.
                buyBtn.GetComponentInChildren<Text>().text = products[pack.productID].price;
            }
            UpdateState();
        });

        UpdateState();
    }


    //= Content =================================================================

    void CreatePackContentTabs(int maxItems)
    {
        // The first PackScreenItem found, including inactive ones, serves as both template and
        // slot 0. Clones are added after it under the same parent, where the GridLayoutGroup
        // positions them.
        PackScreenItem content = GetComponentInChildren<PackScreenItem>(true);
        cellSize = content.GetComponent<RectTransform>().sizeDelta;
        packContentTabs = new List<PackScreenItem>() { content };

        RectTransform contentTab = content.transform as RectTransform;
        for(int i = 1; i < maxItems; i++)
        {
            GameObject o = Instantiate(content.gameObject);
            packContentTabs.Add(o.GetComponent<PackScreenItem>());
            RectTransform rt = o.transform as RectTransform;

            rt.SetParent(contentTab.parent, false);
            rt.anchoredPosition = contentTab.anchoredPosition;
            rt.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Matches IDs against every vehicle ID, then every costume ID, then every pack ID, and uses
    /// the outer index as the item type. Output follows catalog order, not input order. IDs found
    /// in no catalog are dropped, and each match is removed from the list, so an ID repeated in the
    /// input matches at most once per catalog entry.
    /// </summary>
    public PackItem[] CreatePackContentList(string[] IDs)
    {
        List<string> packIDs = new List<string>(IDs);
        List<PackItem> packItem = new List<PackItem>();
        string[][] productIDs = new string[][] {
                Array.ConvertAll(VehicleInfoSet.instance.data, (info) => { return info.id; }),
                Array.ConvertAll(CostumeInfoSet.instance.data, (info) => { return info.GetId(); }),
                PurchasePacks.GetPackIDs()
            };
      
        for(int i = 0; i < productIDs.Length; i++)
        {
            for(int j = 0; j < productIDs[i].Length; j++)
            {
                for(int k = 0; k < packIDs.Count; k++)
                {
                    if(packIDs[k] == productIDs[i][j])
                    {
                        packItem.Add(new PackItem((PackItem.Type)i, packIDs[k]));
                        packIDs.RemoveAt(k);
                        break;
                    }
                }
            }
        }

        return packItem.ToArray();
    }

    /// <summary>
    /// Vehicle and costume tiles get an empty action; packs and any other type get null, which
    /// PackScreenItem.OnSelect ignores.
    /// </summary>
    Action GetPackContentItemClickHandler(PackItem item)
    {
        switch(item.type)
        {
            case PackItem.Type.Vehicle:
                return () =>
                {

                };
            case PackItem.Type.Costume:
                return () =>
                {

                };
            case PackItem.Type.Pack:
                return null;
        }

        return null;
    }

    //============================================================================

    void CloseScreen()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back, retrigger:false);

        // Reopens the map theme recorded in lastTheme. The SetActive(false) below triggers
        // OnDisable, which resets it to -1.
        if(lastTheme > -1)
            WorldMap.instance.OpenMap(lastTheme);

        gameObject.SetActive(false);

        // Runs after this screen is hidden so the location menu refreshes.
        if(WorldMap.instance.active)
            WorldMap.instance.RefreshLocationMenu();

        activeInstance = false;
    }

    void OnBuy()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, retrigger:false);
        // Returns whether a payment request started. Only then is interaction locked and BACK
        // ignored, until OnTransactionUpdate reports a state other than Purchasing.
        bool running = StoreManager.RequestProductPayment(currentPack.productID);
        if(running)
        {
            isTransacting = true;
            EnableInteraction(false);
        }
    }


    /// <summary>
    /// Make sure to call this if something outside of this screen changes the models data.
    /// </summary>
    public void UpdateState()
    {
        EnableInteraction(!isTransacting);
        transactionStatus.SetActive(false);
        bool contentLocked = false;

        float savingsTotalAmount = 0f;
        // Savings are shown only when the pack price and every content price are known (above 0).
        // Example: contents of 2,990,000 and 1,990,000 micros and a pack of 2,990,000 give
        // (4,980,000 - 2,990,000) / 4,980,000 * 100 = 39.96, which Convert.ToInt16 rounds to 40.
        bool pricelessContent = packPrice <= 0;
        for(int i = 0; i < packContents.Length; i++)
        {
            // Content counts as locked if any item is still locked; an empty pack counts as fully
            // owned.
            contentLocked |= !packContents[i].unlocked;
            pricelessContent |= packContents[i].price <= 0;
            savingsTotalAmount += packContents[i].price;
        }

        if(!pricelessContent)
        {
            savingsText.text = Translation.Format("pack.savings", 
                System.Convert.ToInt16(((savingsTotalAmount - packPrice) / savingsTotalAmount) * 100));
        }
        else
        {
            savingsText.text = String.Empty;
        }

        // When everything is owned, the status shows "already owned", and
        // ToggleTransactionStatusText hides the buy button and savings text.
        transactionStatusText.text = contentLocked ? String.Empty : Translation.Get("pack.alreadyowned");
        ToggleTransactionStatusText(!contentLocked);
        // A deferred transaction for this pack overrides that: its status text is shown and the
        // buy button is hidden.
        if(contentLocked && StoreManager.IsTransactionDeferred(currentPack.productID))
        {
            transactionStatusText.text = Translation.Get("iap.transactiondeferred");
            ToggleTransactionStatusText(true);
            buyBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Updates for other products are ignored. Purchasing shows progress but keeps the lock. Any
    /// other state ends the transaction, rebuilds state through UpdateState, then sets the outcome
    /// text.
    /// </summary>
    void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        if(productIdentifier != currentPack.productID)
            return;

        if(state == StoreManager.SKPaymentTransactionState.Purchasing)
        {
            ToggleTransactionStatusText(true);
            transactionStatusText.text = Translation.Get("iap.purchasing");
        }
        else
        {
            isTransacting = false;
            
            UpdateState();

            if(state == StoreManager.SKPaymentTransactionState.Deferred)
            {
                // This branch sets the text without changing visibility; UpdateState has just
                // decided whether the status panel is shown.
                transactionStatusText.text = Translation.Get("iap.transactiondeferred");
            }
            else if(state == StoreManager.SKPaymentTransactionState.Purchased)
            {
                ToggleTransactionStatusText(true);
                transactionStatusText.text = Translation.Get("iap.purchasesuccessful");
                
                // Refreshes sibling screens so they reflect the newly unlocked content.
                UpdateParentScene();
            }
            else if(state == StoreManager.SKPaymentTransactionState.Failed)
            {
                ToggleTransactionStatusText(true);
                transactionStatusText.text = Translation.Get("iap.transactionfailed");
            }
            else if(state == StoreManager.SKPaymentTransactionState.Canceled)
            {
                // A cancelled purchase reuses the failed message.
                ToggleTransactionStatusText(true);
                transactionStatusText.text = Translation.Get("iap.transactionfailed");
            }
        }
    }

    /// <summary>
    /// Cached on first use by EnableInteraction.
    /// </summary>
    CanvasGroup cg;
    void EnableInteraction(bool interactable)
    {
        if(cg == null)
            cg = GetComponent<CanvasGroup>();

        cg.interactable = interactable;
    }

    /// <summary>
    /// The status panel and the buy and savings controls are shown exclusively; buy and savings
    /// also require a known pack price (0 or more).
    /// </summary>
    void ToggleTransactionStatusText(bool active)
    {
        bool validPrice = packPrice >= 0;
        buyBtn.gameObject.SetActive(!active && validPrice);
        savingsText.gameObject.SetActive(!active && validPrice);
        transactionStatus.SetActive(active);
    }

    /// <summary>
    /// Sibling screens are looked up by name under the same parent and refreshed only if present
    /// and active.
    /// </summary>
    void UpdateParentScene()
    {
        Transform t = transform.parent.Find("VehicleScreen");
        if(t && t.gameObject.activeSelf) t.GetComponent<VehicleScreen>().RefreshData();
        
        t = transform.parent.Find("CostumeScreen");
        if(t && t.gameObject.activeSelf) t.GetComponent<CostumeScreen>().RefreshData();

        t = transform.parent.Find("CommonScreen");
        if(t && t.gameObject.activeSelf) t.GetComponent<CommonScreen>().UpdateCoinDisplay();
    }

}
