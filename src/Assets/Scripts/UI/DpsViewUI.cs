/*
 * Writes three damage figures, already formatted as strings by the caller, into the overall, party
 * and tap-damage labels.
 */
using UnityEngine;

public class DpsViewUI : DpsView {

    public UILabel comprehensive;
    public UILabel party;
    public UILabel mine;

    public override void SetAllDps(string power) {
        comprehensive.text = power;
    }

    public override void SetPartyDps(string power) {
        party.text = power;
    }

    public override void SetTapDamage(string power) {
        mine.text = power;
    }
}
