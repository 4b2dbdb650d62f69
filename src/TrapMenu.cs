/*
 * A three-wire trap panel: each Display arms it and picks one bad wire at random, and pressing a
 * wire button sets State to Failed if it is the bad one, otherwise Defused. The menu registers
 * itself in MenuDict while alive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Welvidex/Menus/Trap Menu")]
public class TrapMenu : InteractableMenu {
    public enum States {
        Inactive,
        Active,
        Defused,
        Failed
    }

    /// <summary>
    /// Bad wire index: 0 is red, 1 green, 2 blue.
    /// </summary>
    private int mBadWire;

    public States State { get; private set; }

    public void OnCancelButton() {
        Hide();
    }
    public void OnRedButton() {
        if (mBadWire == 0) {
            State = States.Failed;
        } else {
            State = States.Defused;
        }
    }
    public void OnGreenButton() {
        if (mBadWire == 1) {
            State = States.Failed;
        } else {
            State = States.Defused;
        }
    }
    public void OnBlueButton() {
        if (mBadWire == 2) {
            State = States.Failed;
        } else {
            State = States.Defused;
        }
    }

    public override void Display() {
        State = States.Active;
        // Integer Range excludes its upper bound, so the result is 0, 1 or 2.
        mBadWire = UnityEngine.Random.Range(0, 3);
        base.Display();
    }

    public override void Hide() {
        State = States.Inactive;
        base.Hide();
    }
    public override void OnAwoken() {
        base.OnAwoken();
        MenuDict.Add<TrapMenu>(this);
    }
    public override void OnStarted() {
        base.OnStarted();
    }
    public override void OnDestroyed() {
        MenuDict.Remove<TrapMenu>();
        base.OnDestroyed();
    }
    public void Update() {
    }
}
