/*
 * Lists monsters as cells in an NGUI grid and switches them between two modes. OnPairClick puts
 * the cells into pair mode and OnLevelClick puts them into level mode, and the visible button
 * (levelBtn or eggListBtn) shows which mode is on. User actions come out through three lazily
 * created Subjects: close, cell click and pair. The pair picker (PairBg) is opened by
 * OnClickAddPair and answers through OnSelectedPair. Update pulses the light sprite while flashing
 * is on, and the "no monsters" label follows the grid's child count.
 */
using UnityEngine;
using UniRx;

public class MonsterScrollUI : MonsterView {
    public UISprite diamond;

    public UISprite coin;

    public UISprite feed;

    public UILabel count;

    public UILabel headerName;

    public GameObject eggListBtn;

    public GameObject levelBtn;

    public UILabel noMonsters;

    /// <summary>
    /// The Subjects are created only when first observed, and the click handlers do nothing, not
    /// even a sound, before that.
    /// </summary>
    Subject<Unit> closeClick;
    Subject<MonsterListModel> click;
    Subject<Pair> pairClick;
    public PairBg pairBg;

    public UIGrid grid;

    public MonsterCell monsterCellPrefab;

    bool isFlash = false;
    public UISprite light;

    void Awake(){
        // Tags the egg list button so it can be looked up by tag elsewhere.
        eggListBtn.tag = "pair_setting_btn";
    }

    /// <summary>
    /// Set by Show so that the OnPairClick call Show makes does not play the button sound; a real
    /// click later finds it cleared.
    /// </summary>
    bool openFlag;
    public override void Show() {
        openFlag = true;
        OnPairClick();
        UpdateNoMonstersLabel();
        pairBg.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public override void Hide() {
        pairBg.gameObject.SetActive(false);
        gameObject.SetActive(false);
        OnHideAddPairView();
    }

    public override void SetHeader(ScrollHeaderType headerType, string num, string name) {
        diamond.gameObject.SetActive(false);
        coin.gameObject.SetActive(false);
        feed.gameObject.SetActive(false);

        if (headerType == ScrollHeaderType.Diamond) diamond.gameObject.SetActive(true);
        if (headerType == ScrollHeaderType.Coin) coin.gameObject.SetActive(true);
        if (headerType == ScrollHeaderType.Feed) feed.gameObject.SetActive(true);

        count.text = num;
        headerName.text = name;
    }

    public override void SetList(MonsterListModel[] models) {
        //Clear child
        NGUITools.DestroyChildren(grid.transform);

        // Only the first cell gets the level-up and pair button tags, so those tags always mark
        // one specific cell.
        for (int i = 0; i < models.Length; i++) {
            var m = Instantiate(monsterCellPrefab);
            m.SetModel(models[i]);
            m.transform.SetParent(grid.transform, false);
            if (i == 0) {
                m.SetButtonTag("monster_level_up_btn", "pair_btn");
            }
        }

        // After a rebuild the buttons show level mode, with levelBtn hidden and eggListBtn shown.
        levelBtn.SetActive(false);
        eggListBtn.SetActive(true);

        grid.Reposition();
        UpdateNoMonstersLabel();
    }

    public override void ChangeModel(int index, MonsterListModel model) {
        var t = grid.transform.GetChild(index);
        var m = t.GetComponent<MonsterCell>();
        m.SetModel(model);
    }

    public override int AddModel(MonsterListModel model) {
        var m = Instantiate(monsterCellPrefab);
        m.SetModel(model);
        m.transform.SetParent(grid.transform, false);

        grid.Reposition();
        UpdateNoMonstersLabel();

        // The new cell is the last one, so its index is the MonsterCell count minus one. This
        // matches ChangeModel's child index only while each grid child holds exactly one cell.
        return grid.GetComponentsInChildren<MonsterCell>().Length - 1;
    }

    public override IObservable<Unit> ObserveCloseClick() {
        // AddTo disposes the Subject when this GameObject is destroyed.
        return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<MonsterListModel> ObserveClick() {
        return click ?? (click = new Subject<MonsterListModel>().AddTo(gameObject));
    }

    public override IObservable<Pair> ObservePair() {
        return pairClick ?? (pairClick = new Subject<Pair>().AddTo(gameObject));
    }

    public void OnCloseClick() {
        if (closeClick != null) {
            closeClick.OnNext(Unit.Default);
            SE.Play("se_button");
        }
    }

    public void OnCellClick(MonsterListModel model) {
        if (click != null) {
            click.OnNext(model);
            // An active eggListBtn means level mode, so a cell click there plays the level-up
            // sound.
            if (eggListBtn.activeSelf) {
                SE.Play("se_levelup_button");
            } else {
                SE.Play("se_button");
            }
        }
    }

    public void OnPairClick() {
        levelBtn.SetActive(true);
        eggListBtn.SetActive(false);
        headerName.text = "おとも設定";

        for (var i = 0; i < grid.transform.childCount; i++) {
            var cell = grid.transform.GetChild(i).GetComponent<MonsterCell>();
            if (cell != null) {
                cell.ChangeMode(true);
            }
        }
        // When this call comes from Show, the first pass clears the flag without a sound; later
        // calls come from clicks and play it.
        if (openFlag) {
            openFlag = false;
        } else {
            SE.Play("se_button");
        }
    }

    public void OnLevelClick() {
        levelBtn.SetActive(false);
        eggListBtn.SetActive(true);
        pairBg.gameObject.SetActive(false);
        headerName.text = "モンスター";

        for (var i = 0; i < grid.transform.childCount; i++) {
            var cell = grid.transform.GetChild(i).GetComponent<MonsterCell>();
            if (cell != null) {
                cell.ChangeMode(false);
            }
        }
        SE.Play("se_button");
    }

    public void OnClickLeftPair(Pair pair) {
        if (pairClick != null) {
            // The caller's Pair object is changed in place, with its job type set to None, before
            // it is sent.
            pair.jobType = HeroJobType.None;
            pairClick.OnNext(pair);
            SE.Play("se_button");
        }
    }

    public void OnSelectedPair(MonsterListModel model, HeroJobType jobType) {
        if (pairClick != null) {
            var p = new Pair();
            p.monster = model;
            p.jobType = jobType;

            pairClick.OnNext(p);
            OnHideAddPairView();
        }
        SE.Play("se_button");

    }

    public void OnClickAddPair(MonsterListModel model) {
        // Toggles the picker. Clicking the same model again (compared with ==) closes it. Clicking
        // another model while it is open only plays the sound. When it is closed, it opens for the
        // model and tells every cell.
        if (pairBg.gameObject.activeInHierarchy) {
            if (pairBg.GetMonsterListModel() == model) {
                pairBg.gameObject.SetActive(false);
                OnHideAddPairView();
            }
        } else {
            pairBg.Show(model);

            var cells = grid.transform;
            for (var i = 0; i < cells.childCount; i++) {
                var cell = grid.transform.GetChild(i).GetComponent<MonsterCell>();
                if (cell != null) {
                    cell.OnShowAddPairView(model);
                }
            }
        }

        SE.Play("se_button");
    }

    void OnHideAddPairView() {
        var cells = grid.transform;
        for (var i = 0; i < cells.childCount; i++) {
            var cell = grid.transform.GetChild(i).GetComponent<MonsterCell>();
            if (cell != null) {
                cell.OnHideAddPairView();
            }
        }
    }

    public override void SetFlash(bool isFlash) {
        this.isFlash = isFlash;
    }

    bool flashUp = true;

    /// <summary>
    /// Alpha rises at 2 per second until it goes past 1 and then falls until it reaches 0 or less,
    /// so one pulse takes about a second. Turning flashing off hides the light and resets it to
    /// rising.
    /// </summary>
    void Update() {
        float speed = 2f;
        if (isFlash) {
            var color = light.color;
            if (flashUp) {
                color.a += Time.deltaTime * speed;
                flashUp = color.a <= 1;
            } else {
                color.a -= Time.deltaTime * speed;
                flashUp = color.a <= 0;
            }
            light.color = color;
        } else {
            flashUp = true;
            var color = light.color;
            color.a = 0;
            light.color = color;
        }
    }

    void UpdateNoMonstersLabel() {
        var childCount = grid.transform.childCount;
        if (childCount > 0) {
            noMonsters.gameObject.SetActive(false);
        } else {
            noMonsters.gameObject.SetActive(true);
        }
    }
}
