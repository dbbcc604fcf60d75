/*
 * Runs one tutorial balloon. It shows a fairy face, types the message out one character at a time,
 * and either waits for a screen tap or points a bouncing hand at a tagged object and waits for
 * that object to be clicked. Show sets up each step from the tutorial id and starts the typing
 * coroutine. Awake builds the reactive chains that turn the typing progress into the blinking next
 * mark and into permission to advance, and that route taps or target clicks into the click
 * subject. Update moves the hand and, once the tagged target is found, places four blocking
 * colliders around it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using NguiTriggers;

public class TutorialUI : TutorialDialog {
    #region constant
    private const float WaitTime = 0.25f;
    private const float NextInterval = 0.5f;
    private const float colliderSize = 2000;
    #endregion

    public Texture2D fairyNormal;
    public Texture2D fairySad;
    public Texture2D fairyLaugh;
    public Texture2D fairySurprise;
    public UITexture fairy;
    public UILabel message;
    public GameObject messageBox;
    public GameObject handObject;
    public BoxCollider boxCollider;
    public BoxCollider messageBoxCollider;
    public GameObject hand;
    public UILabel next;
    public BoxCollider top;
    public BoxCollider bottom;
    public BoxCollider left;
    public BoxCollider right;
    public CharacterSetNameDialog nameDialog;

    float wait;
    Subject<Unit> click;
    Subject<string> initName;

    /// <summary>
    /// Number of characters shown so far; reaching messageText's length means the whole message is
    /// visible.
    /// </summary>
    ReactiveProperty<int> messageIndex = new ReactiveProperty<int>(0);
    ReactiveProperty<string> messageText = new ReactiveProperty<string>((string)null);
    float nextInterval;

    /// <summary>
    /// Tag of the object the hand points at; while it is null, a screen tap advances the step, and
    /// while it holds a tag, only a click on that object does.
    /// </summary>
    ReactiveProperty<string> handTargetTag = new ReactiveProperty<string>((string)null);
    bool isUpsideDown = false;
    bool showNext = true;

    public override IObservable<string> ObserveInitName() {
        return initName ?? (initName = new Subject<string>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveClick() {
        return click ?? (click = new Subject<Unit>().AddTo(gameObject));
    }

    public override void Hide() {
        StartCoroutine(DestoryDialog());
    }

    public override void HideMessage() {
        messageBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks the fairy texture, resets the typing state, then applies per-step layout by id prefix
    /// and last character. An emotion outside the four checked values leaves the previous texture
    /// in place.
    /// </summary>
    public void Show(float interval, string tutorialId, string message, FairyEmotion emotion) {
        if (emotion == FairyEmotion.None) {
            this.fairy.mainTexture = this.fairyNormal;
        } else if (emotion == FairyEmotion.Sad) {
            this.fairy.mainTexture = this.fairySad;
        } else if (emotion == FairyEmotion.Smiley) {
            this.fairy.mainTexture = this.fairyLaugh;
        } else if (emotion == FairyEmotion.Surprised) {
            this.fairy.mainTexture = this.fairySurprise;
        }

        wait = WaitTime;

        // Resetting the index to 0 makes the visibility chain in Awake report false, which hides
        // the triangle and blocks advancing until typing ends again.
        messageIndex.Value = 0;
        messageText.Value = message;
        messageBoxCollider.enabled = true;
        boxCollider.enabled = true;

        next.enabled = false;

        isUpsideDown = false;
        showNext = true;

        // Ids starting 0002 and ending in 1 open the name dialog and move the balloon down to y =
        // -350 so it does not cover the dialog.
        if (tutorialId.StartsWith("0002")) {
            if (tutorialId.EndsWith("1")) {
                nameDialog.gameObject.SetActive(true);
                messageBox.transform.localPosition = new Vector3(0, -350, 0);
            }
        } else if (tutorialId.StartsWith("0002")) {
            showNext = false;
        } else if (tutorialId.StartsWith("0003")) {
            messageBox.transform.localPosition = new Vector3(0, 350, 0);
        } else if (tutorialId.StartsWith("0004")) {
            if (tutorialId.EndsWith("2")) {
                // For 0004 step 2, any open party panel is closed first so the hand can point at
                // the party button itself.
                ClosePartyScrollUI();
                handTargetTag.Value = "party_btn";
            } else if (tutorialId.EndsWith("3")) {
                // Step 3 opens the party panel through its button if it is missing or inactive, so
                // the level-up button the hand targets is on screen.
                PartyScrollUI partyScrollUI = GameObject.FindObjectOfType<PartyScrollUI>();
                if (partyScrollUI == null || !partyScrollUI.gameObject.activeInHierarchy) {
                    PartyButton partyButton = GameObject.FindObjectOfType<PartyButton>();
                    partyButton.Click();
                }
                handTargetTag.Value = "main_hero_level_up_btn";
            }
        } else if (tutorialId.StartsWith("0005")) {
            if (tutorialId.EndsWith("2")) {
                ClosePartyScrollUI();
                handTargetTag.Value = "party_btn";
            } else if (tutorialId.EndsWith("3")) {
                PartyScrollUI partyScrollUI = GameObject.FindObjectOfType<PartyScrollUI>();
                if (partyScrollUI == null || !partyScrollUI.gameObject.activeInHierarchy) {
                    PartyButton partyButton = GameObject.FindObjectOfType<PartyButton>();
                    partyButton.Click();
                }
                handTargetTag.Value = "hero_unlock_btn";
            }
        } else if (tutorialId.StartsWith("0006")) {
            if (tutorialId.EndsWith("1")) {
                messageBox.transform.localPosition = new Vector3(0, 350, 0);
            }
        } else if (tutorialId.StartsWith("0007")) {
            if (tutorialId.EndsWith("1")) {
                handTargetTag.Value = "offline_gold_btn";
                // Flips the hand vertically in Update the first time it is placed on the target.
                isUpsideDown = true;
            }
        } else if (tutorialId.StartsWith("0008")) {
            if (tutorialId.EndsWith("1")) {
                handTargetTag.Value = "fairy";
            }
        } else if (tutorialId.StartsWith("0009")) {
            messageBox.transform.localPosition = new Vector3(0, 350, 0);
        } else if (tutorialId.StartsWith("0010")) {
            messageBox.transform.localPosition = new Vector3(0, 350, 0);
        } else if (tutorialId.StartsWith("0011")) {
            if (tutorialId.EndsWith("1")) {
                CloseMonsterScrollUI();
                handTargetTag.Value = "monster_btn";
            } else if (tutorialId.EndsWith("2")) {
                MonsterScrollUI monsterScrollUI = GameObject.FindObjectOfType<MonsterScrollUI>();
                if (monsterScrollUI == null || !monsterScrollUI.gameObject.activeInHierarchy) {
                    MonsterButton monsterButton = GameObject.FindObjectOfType<MonsterButton>();
                    monsterButton.Click();
                }
                handTargetTag.Value = "monster_level_up_btn";
            }
        } else if (tutorialId.StartsWith("0012")) {
            if (tutorialId.EndsWith("2")) {
                CloseMonsterScrollUI();
                handTargetTag.Value = "monster_btn";
            } else if (tutorialId.EndsWith("3")) {
                MonsterScrollUI monsterScrollUI = GameObject.FindObjectOfType<MonsterScrollUI>();
                if (monsterScrollUI == null || !monsterScrollUI.gameObject.activeInHierarchy) {
                    MonsterButton monsterButton = GameObject.FindObjectOfType<MonsterButton>();
                    monsterButton.Click();
                }
                handTargetTag.Value = "pair_btn";
            } else if (tutorialId.EndsWith("4")) {
                messageBox.transform.localPosition = new Vector3(0, 350, 0);
                handTargetTag.Value = "main_hero";
            }
        } else if (tutorialId.StartsWith("0013")) {
            if (tutorialId.EndsWith("5")) {
                // Closes all four scroll panels so the skill button targeted next is not covered.
                ClosePartyScrollUI();
                CloseMonsterScrollUI();
                CloseShopScrollUI();
                CloseAchievementScrollUI();

                handTargetTag.Value = "main_hero_skill_btn";
            }
        } else if (tutorialId.StartsWith("0014")) {
            messageBox.transform.localPosition = new Vector3(0, 350, 0);
        } else if (tutorialId.StartsWith("0015")) {
            messageBox.transform.localPosition = new Vector3(0, 350, 0);
        }

        // Only ids ending in 1 play the pop-in animation; other steps reuse the balloon at its
        // current scale.
        if (tutorialId.EndsWith("1")) {
            StartCoroutine(ShowDialog(interval));
        }

        // Typing starts right away and runs alongside the pop-in, which first waits for the given
        // interval.
        StartCoroutine(UpdateMessage());
    }

    public void ShowAllMessage() {
        // Jumping the index to the full length ends the typing loop on its next pass, and that
        // loop then writes the full text.
        messageIndex.Value = messageText.Value.Length;
    }

    public void OnInitName(UILabel label) {
        // Once the name is entered, the name dialog closes, the name is sent on, and the step
        // advances as if the target had been clicked.
        wait = 0;
        nameDialog.gameObject.SetActive(false);

        if (initName != null) {
            initName.OnNext(label.text);
        }
        OnDummyButtonClick();
    }

    /// <summary>
    /// Returns the screen position of a tap that began this frame: mouse button 0 in the editor,
    /// otherwise the first touch in the Began phase. Returns null if there is no such tap.
    /// </summary>
    static Vector2? GetTapPosition() {
        if (Application.isEditor) {
            if (Input.GetMouseButtonDown(0)) {
                return Input.mousePosition;
            }
        } else {
            foreach (var t in Input.touches) {
                if (t.phase == TouchPhase.Began) {
                    return t.position;
                }
            }
        }
        return null;
    }

    private static Vector3 GetCenter(UIWidget widget) {
        Vector3 sum = Vector3.zero;
        foreach (Vector3 point in widget.worldCorners) {
            sum += point;
        }
        // Averages the widget's world corners to get its center; dividing by the corner count is
        // done as a per-axis scale.
        return Vector3.Scale(sum, Vector3.one / widget.worldCorners.Length);
    }

    /// <summary>
    /// Prefers a component implementing ITutorialButton, so such a button decides what counts as a
    /// click. Otherwise it uses the object's plain click stream. With no object for the tag, the
    /// stream is empty and no click ever comes from it.
    /// </summary>
    static IObservable<Unit> ObserveOnClickByTag(string tag) {
        var target = GameObject.FindWithTag(tag);
        if (target) {
            var tutorialButton = target.GetComponent(typeof(ITutorialButton)) as ITutorialButton;
            if (tutorialButton != null) {
                return tutorialButton.ObserveClick();
            }
            return target.OnClickAsObservable();
        }
        return Observable.Empty<Unit>();
    }

    IDisposable triangleBlinkDisposable;
    IDisposable handTargetTagConnection;

    void Awake() {
        // True only when the message is set and every character is shown; DistinctUntilChanged and
        // Share let both chains below use one upstream subscription and react only to changes.
        var visibleStatus = messageText
            .CombineLatestIntoTuple(messageIndex)
            .Select(reactiveTuple => {
                var message = reactiveTuple.Item1;
                var index = reactiveTuple.Item2;

                return (message != null && index >= message.Length);
            })
            .DistinctUntilChanged()
            .Share();

        // Becomes true 0.5 s after the text is fully shown and false at once when typing restarts;
        // Switch drops a pending delayed true if the status turns false first.
        shouldShowTriangle = visibleStatus
            .Select(x => x ? Observable.Return(true).Delay(TimeSpan.FromSeconds(0.5)) : Observable.Return(false))
            .Switch()
            .ToReadOnlyReactiveProperty();

        // Same pattern with a 1.0 s delay: a screen tap advances the step only after the full text
        // has been visible for one second.
        canContinueStep = visibleStatus
            .Select(x => x ? Observable.Return(true).Delay(TimeSpan.FromSeconds(1.0)) : Observable.Return(false))
            .Switch()
            .ToReadOnlyReactiveProperty();

        // Each time the triangle becomes due, its blink cycle restarts in the visible phase.
        var shouldShowTriangleSending = shouldShowTriangle.Subscribe(x => {
            if (x) {
                nextInterval = NextInterval;
            }
        });

        // While the triangle is due, this runs every frame and stops once the next label is
        // destroyed. nextInterval counts down from 0.5: above 0 the mark is shown, from 0 down to
        // -0.5 it is hidden, then it resets. This gives roughly half a second on and half a second
        // off.
        var blink = shouldShowTriangle
            .Select(x => x ? this.UpdateAsObservable() : Observable.Never<Unit>())
            .Switch()
            .TakeWhileObjectExists(next)
            .Subscribe(_ => {
                if (nextInterval <= 0) {
                    next.enabled = false;
                    if (nextInterval <= -NextInterval) {
                        nextInterval = NextInterval;
                    }
                } else {
                    // The next mark is never shown while the hand points at a target, or when the
                    // step turned showNext off.
                    if (handTargetTag.Value == null || handTargetTag.Value.Length == 0) {
                        if (showNext) {
                            next.enabled = true;
                        }
                    }
                }
                nextInterval -= Time.deltaTime;
            });

        triangleBlinkDisposable = StableCompositeDisposable.Create(shouldShowTriangleSending, blink);

        // Each new tag switches the input source. A tag means clicks on that object, coded 1. Null
        // means a per-frame check for a screen tap while the name dialog is closed, coded 2.
        // Switch drops the previous source.
        handTargetTagConnection = handTargetTag
            .Select(tag => {
                if (tag != null) {
                    return ObserveOnClickByTag(tag).Select(_ => 1);
                }
                return this.UpdateAsObservable()
                    .Where(_ => !nameDialog.gameObject.activeInHierarchy && GetTapPosition().HasValue)
                    .Select(_ => 2);
            })
            .Switch()
            .Subscribe(type => {
                switch (type) {
                    case 1:
                        OnDummyButtonClick();
                        break;
                    case 2:
                        OnScreenClick();
                        break;
                }
            });
    }

    /// <summary>
    /// A target click shows the full text and emits a click at once, without waiting for
    /// canContinueStep.
    /// </summary>
    void OnDummyButtonClick() {
        messageIndex.Value = messageText.Value.Length;
        message.text = messageText.Value;

        if (click != null) {
            click.OnNext(Unit.Default);
        }
    }

    /// <summary>
    /// A screen tap advances only if the message box collider is on and the text has been fully
    /// shown for a second; any earlier tap just reveals the rest of the text.
    /// </summary>
    void OnScreenClick() {
        if (messageBoxCollider.enabled && canContinueStep.Value) {
            if (click != null) {
                click.OnNext(Unit.Default);
            }
        } else {
            messageIndex.Value = messageText.Value.Length;
        }
    }

    /// <summary>
    /// Disposes the derived properties and both subscription groups so no chain keeps running on
    /// this destroyed object.
    /// </summary>
    void OnDestroy() {
        shouldShowTriangle.Dispose();
        canContinueStep.Dispose();
        if (triangleBlinkDisposable != null) {
            triangleBlinkDisposable.Dispose();
            triangleBlinkDisposable = null;
        }
        if (handTargetTagConnection != null) {
            handTargetTagConnection.Dispose();
            handTargetTagConnection = null;
        }
    }

    Vector3 _offset = Vector3.zero;
    Transform _target;

    Vector3 _velocity = Vector3.zero;
    bool _teleport = true;

    Vector3 targetPosition {
        get {
            var widget = _target.GetComponent<UIWidget>();
            if (widget) {
                return GetCenter(widget);
            }
            return _target.position;
        }
    }
    ReadOnlyReactiveProperty<bool> shouldShowTriangle;
    ReadOnlyReactiveProperty<bool> canContinueStep;

    void Update() {
        wait -= Time.deltaTime;

        // The hand is placed on the target exactly in its first frame, then follows it with
        // SmoothDamp over about 0.2 s, so it keeps up if the target moves.
        if (_target) {
            if (_target) {
                if (_teleport) {
                    handObject.transform.position = targetPosition;
                    if (isUpsideDown) {
                        handObject.transform.localScale = new Vector3(1, -1, 0);
                    }
                    _teleport = false;
                } else {
                    handObject.transform.position = Vector3.SmoothDamp(handObject.transform.position, targetPosition, ref _velocity, 0.2f);
                }
                // Bounces the hand up by |sin(180° per second × time)| × 40, a one-second cycle;
                // at 0.5 s the sine is 1, so it sits 40 units up.
                hand.transform.localPosition = Vector3.up * (Mathf.Abs(Mathf.Sin(Time.time * 180 * Mathf.Deg2Rad)) * 40) + _offset;
                if (!handObject.activeInHierarchy) {
                    handObject.gameObject.SetActive(true);
                }
            }
        } else {
            // Until the tagged object exists, it is looked up again each frame; while it is
            // missing, the text-only colliders stay on.
            if (handTargetTag.Value != null && handTargetTag.Value.Length > 0) {
                GameObject newTarget = GameObject.FindWithTag(handTargetTag.Value);
                if (newTarget) {
                    _target = newTarget.transform;
                    UIWidget widget = _target.GetComponent<UIWidget>();
                    if (widget) {
                        // The four blockers are placed beside the target, each offset by 1000 plus
                        // half the target's size. The target's area stays free for clicks, and the
                        // rest of the screen is covered.
                        ChangeCollider(false);

                        // widget.height is an int, so half of it truncates: a height of 100 puts
                        // the top blocker at y = 1050, and 101 also gives 1050.
                        top.center = new Vector3(0, 1000 + widget.height / 2, 0);
                        bottom.center = new Vector3(0, -1000 - widget.height / 2, 0);
                        right.center = new Vector3(1000 + widget.width / 2, 0);
                        left.center = new Vector3(-1000 - widget.width / 2, 0);
                    } else {
                        BoxCollider collider = _target.GetComponent<BoxCollider>();
                        if (collider) {
                            ChangeCollider(false);

                            // For a plain collider, the offsets are added to the collider's own
                            // center, so a collider whose center is off its object's origin is
                            // still framed correctly.
                            top.center = collider.center + new Vector3(0, 1000 + collider.size.y / 2, 0);
                            bottom.center = collider.center + new Vector3(0, -1000 - collider.size.y / 2, 0);
                            right.center = collider.center + new Vector3(1000 + collider.size.x / 2, 0);
                            left.center = collider.center + new Vector3(-1000 - collider.size.x / 2, 0);
                        }
                    }
                } else {
                    ChangeCollider(true);
                }
            }
        }
    }

    void ClosePartyScrollUI() {
        PartyScrollUI partyScrollUI = GameObject.FindObjectOfType<PartyScrollUI>();
        if (partyScrollUI != null && partyScrollUI.gameObject.activeInHierarchy) {
            partyScrollUI.OnCloseClick();
        }
    }

    void CloseMonsterScrollUI() {
        MonsterScrollUI monsterScrollUI = GameObject.FindObjectOfType<MonsterScrollUI>();
        if (monsterScrollUI != null && monsterScrollUI.gameObject.activeInHierarchy) {
            monsterScrollUI.OnCloseClick();
        }
    }

    void CloseShopScrollUI() {
        ShopScrollUI shopScrollUI = GameObject.FindObjectOfType<ShopScrollUI>();
        if (shopScrollUI != null && shopScrollUI.gameObject.activeInHierarchy) {
            shopScrollUI.OnCloseClick();
        }
    }

    void CloseAchievementScrollUI() {
        AchievementScrollUI achievementScrollUI = GameObject.FindObjectOfType<AchievementScrollUI>();
        if (achievementScrollUI != null && achievementScrollUI.gameObject.activeInHierarchy) {
            achievementScrollUI.OnCloseClick();
        }
    }

    /// <summary>
    /// Text-only mode turns on the full-screen and message-box colliders and turns the blockers
    /// off. The other mode only turns the blockers on; the two main colliders are turned off at the
    /// end of UpdateMessage.
    /// </summary>
    void ChangeCollider(bool isTextOnly) {
        if (isTextOnly) {
            boxCollider.enabled = true;
            messageBoxCollider.enabled = true;

            top.enabled = false;
            bottom.enabled = false;
            right.enabled = false;
            left.enabled = false;
        } else {
            top.enabled = true;
            bottom.enabled = true;
            right.enabled = true;
            left.enabled = true;
        }
    }

    /// <summary>
    /// Pops the balloon in. Its scale starts at zero and, after the interval, grows by 6 per second
    /// until x passes 110 % of the saved scale. It then shrinks back, and the saved scale is set at
    /// the end. With a scale of 1, growth takes about 0.18 s.
    /// </summary>
    private IEnumerator ShowDialog(float interval) {
        Vector3 ls = messageBox.transform.localScale;
        messageBox.transform.localScale = ls * 0;

        yield return new WaitForSeconds(interval);

        SE.Play("se_balloon_open");
        float speed = 6;
        Vector3 tls = messageBox.transform.localScale;
        while (tls.x < ls.x * 1.1f) {
            tls += Vector3.one * Time.deltaTime * speed;
            messageBox.transform.localScale = tls;
            yield return null;
        }
        while (tls.x > ls.x) {
            tls -= Vector3.one * Time.deltaTime * speed;
            // The guard keeps the shrink from dropping below the saved scale between frames; the
            // exact value is set after the loop.
            if (tls.x > ls.x) {
                messageBox.transform.localScale = tls;
            }
            yield return null;
        }

        messageBox.transform.localScale = ls;
    }

    /// <summary>
    /// Shrinks the balloon by 10 per second (about 0.1 s from scale 1), never writing a scale at or
    /// below zero, then destroys the whole tutorial object.
    /// </summary>
    private IEnumerator DestoryDialog() {
        SE.Play("se_balloon_close");
        float speed = 10;
        Vector3 tls = messageBox.transform.localScale;
        while (tls.x > 0) {
            tls -= Vector3.one * Time.deltaTime * speed;
            if (tls.x > 0) {
                messageBox.transform.localScale = tls;
            }
            yield return null;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Reveals one more character every 0.05 s, so a 40-character message takes about 2 s;
    /// ShowAllMessage or a tap can cut this short.
    /// </summary>
    private IEnumerator UpdateMessage() {
        while (messageIndex.Value < messageText.Value.Length) {
            messageIndex.Value++;
            message.text = messageText.Value.Substring(0, messageIndex.Value);
            yield return new WaitForSeconds(0.05F);
        }
        message.text = messageText.Value;

        // When a hand target is set, the full-screen and message colliders turn off after typing,
        // so only the space left by the blockers, over the target, takes clicks.
        if (handTargetTag.Value != null && handTargetTag.Value.Length > 0) {
            boxCollider.enabled = false;
            messageBoxCollider.enabled = false;
        }
    }
}
