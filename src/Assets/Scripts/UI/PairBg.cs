/*
 * Remembers which monster the pair picker was opened for. PairHero passes that monster and the
 * chosen job to the MonsterScrollUI it finds in the scene, then hides the picker.
 */
using UnityEngine;
using UniRx;

public class PairBg : MonoBehaviour {
    MonsterListModel model;

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
    }

    public void Show(MonsterListModel model) {
        this.model = model;

        gameObject.SetActive(true);
    }

    public MonsterListModel GetMonsterListModel() {
        return this.model;
    }

    public void PairHero(HeroJobType jobType) {
        var monsterScrollUI = FindObjectOfType<MonsterScrollUI>();
        if (monsterScrollUI != null) monsterScrollUI.OnSelectedPair(model, jobType);

        gameObject.SetActive(false);
    }
}
