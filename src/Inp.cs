using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

// New Input System: read every device this frame through its cached
// current getters (no per-frame device scans).
public static class Inp {
    // Headless self-test: suppress live input so only injected state registers.
    public static bool Scripted;
    public static Vector2 MousePos;
    public static Vector2 MouseDelta;
    public static bool MouseMoved;

    /// <summary>
    /// Inject replaces the whole set, so each call must list every key meant to be held that frame.
    /// </summary>
    static readonly HashSet<Key> inj = new HashSet<Key>();
    static readonly HashSet<Key> prev = new HashSet<Key>();
    public static void Inject(params Key[] keys) {
        inj.Clear();
        foreach (Key k in keys) {
            inj.Add(k);
        }
    }
    /// <summary>
    /// Call once at the end of each frame, after all Down queries. This snapshot is the only edge
    /// history for injected keys; live keys use the Input System's own per-frame edges.
    /// </summary>
    public static void EndFrame() {
        prev.Clear();
        prev.UnionWith(inj);
    }

    /// <summary>
    /// Null while Scripted, so pad buttons, stick and triggers all read idle.
    /// </summary>
    static Gamepad Pad
        => Scripted ? null : Gamepad.current;

    // Gamepad equivalents of keyboard keys, so the Held()/Down() call sites
    // are unchanged: Space/LeftCtrl = south, LeftShift = east, Z = left
    // shoulder, X = north, C = right shoulder, P/Enter = start,
    // Escape = select.
    static ButtonControl PadButton(Gamepad p, Key k) {
        switch (k) {
            case Key.Space: case Key.LeftCtrl: return p.buttonSouth;
            case Key.LeftShift: return p.buttonEast;
            case Key.Z:         return p.leftShoulder;
            case Key.X:         return p.buttonNorth;
            case Key.C:         return p.rightShoulder;
            case Key.P: case Key.Enter: return p.startButton;
            case Key.Escape:    return p.selectButton;
        }
        // Keys without a pad equivalent answer from the keyboard alone.
        return null;
    }
    public static bool Held(Key k) {
        // Injected keys are checked before Scripted, so they still register in headless mode.
        if (inj.Contains(k)) return true;
        if (Scripted) return false;
        Keyboard kb = Keyboard.current;
        if (kb != null && kb[k].isPressed) return true;
        Gamepad pad = Pad;
        ButtonControl b = pad != null ? PadButton(pad, k) : null;
        return b != null && b.isPressed;
    }
    public static bool Down(Key k) {
        // An injected key is Down only on the first frame it appears after EndFrame. Kept
        // injected, it stays Held but never Down again.
        if (inj.Contains(k) && !prev.Contains(k)) return true;
        if (Scripted) return false;
        Keyboard kb = Keyboard.current;
        if (kb != null && kb[k].wasPressedThisFrame) return true;
        Gamepad pad = Pad;
        ButtonControl b = pad != null ? PadButton(pad, k) : null;
        return b != null && b.wasPressedThisFrame;
    }

    const float StickDead = 0.2f, StickDigital = 0.5f;
    static Vector2 stick, prevStick;
    static bool trigR, prevTrigR, trigL, prevTrigL;

    public static void Update(Rect pixelRect) {
        // Last frame's stick and trigger states are saved before reading, so the edge properties
        // compare against them. Call exactly once per frame, before any queries.
        prevStick = stick;
        prevTrigR = trigR;
        prevTrigL = trigL;
        Gamepad pad = Pad;
        if (pad != null) {
            // Left stick (normalized, +y = up) plus D-pad, with a radial
            // dead zone. dpad is already on the same -1..1/+y-up convention,
            // so the two just add.
            Vector2 raw = pad.leftStick.ReadValue() + pad.dpad.ReadValue();
            // Radial dead zone: a combined deflection below 0.2 reads as zero. Stick plus D-pad
            // can exceed 1 and is clamped, so (1,0)+(1,0) becomes (1,0).
            stick = raw.magnitude < StickDead ? Vector2.zero : Vector2.ClampMagnitude(raw, 1f);
            // Triggers become digital buttons past half travel.
            trigR = pad.rightTrigger.ReadValue() > StickDigital;
            trigL = pad.leftTrigger.ReadValue() > StickDigital;
        } else {
            stick = Vector2.zero;
            trigR = trigL = false;
        }

        Mouse m = Mouse.current;
        // With no mouse, in scripted mode, or with a zero-width rect, MousePos keeps its last
        // value and the delta reads zero.
        if (Scripted || m == null || pixelRect.width < 1) {
            MouseMoved = false;
            MouseDelta = Vector2.zero;
            return;
        }
        // Screen pixels -> 1024x768 logical, relative to the camera's pixel
        // rect.
        Vector2 px = m.position.ReadValue();
        // Example: with pixelRect (0,0,2048,1536), pixel (1024,768) maps to (512,384). Both spaces
        // have y up from the bottom-left.
        Vector2 sp = new Vector2(
            (px.x - pixelRect.x) / pixelRect.width * Draw.W,
            (px.y - pixelRect.y) / pixelRect.height * Draw.H);
        // The first sample gives zero delta, so the initial cursor position does not register as a
        // jump.
        MouseDelta = mouseInit ? sp - MousePos : Vector2.zero;
        mouseInit = true;
        MousePos = sp;
        // Only counts while the game has focus.
        MouseMoved = MouseDelta.sqrMagnitude > StickDead && Application.isFocused;
    }
    static bool mouseInit;

    // 0 = left, 1 = right, 2 = middle.
    static ButtonControl Btn(int b) {
        Mouse m = Mouse.current;
        if (m == null) return null;
        // Any value other than 0 or 1 selects the middle button.
        return b == 1 ? m.rightButton : b == 0 ? m.leftButton : m.middleButton;
    }
    public static bool MouseHeld(int b) {
        if (Scripted) return false;
        ButtonControl c = Btn(b);
        return c != null && c.isPressed;
    }
    public static bool MouseDown(int b) {
        if (Scripted) return false;
        ButtonControl c = Btn(b);
        return c != null && c.wasPressedThisFrame;
    }

    // Movement vector: the stick/D-pad when deflected, otherwise the
    // normalized digital directions.
    public static Vector2 Move {
        get {
            // The analog value wins whenever it is outside the dead zone. Digital diagonals are
            // normalized, so up+right gives about (0.707, 0.707).
            if (stick != Vector2.zero) return stick;
            Vector2 v = new Vector2(
                (Right ? 1 : 0) - (Left ? 1 : 0), (Up ? 1 : 0) - (DownHeld ? 1 : 0));
            return v == Vector2.zero ? v : v.normalized;
        }
    }

    // Stick/D-pad as digital directions, with threshold-crossing edges so a
    // steady pad and held keys both behave the same way in the menu/grid.
    static bool SL { get { return stick.x < -StickDigital; } }
    /// <summary>
    /// Digital stick directions need 0.5, well past the 0.2 dead zone, so slight deflections move
    /// analogue play without stepping menus.
    /// </summary>
    static bool SR { get { return stick.x > StickDigital; } }
    static bool SU { get { return stick.y > StickDigital; } }
    static bool SD { get { return stick.y < -StickDigital; } }
    static bool PL { get { return prevStick.x < -StickDigital; } }
    static bool PR { get { return prevStick.x > StickDigital; } }
    static bool PU { get { return prevStick.y > StickDigital; } }
    static bool PD { get { return prevStick.y < -StickDigital; } }

    private static bool SomeKeyDown() { Keyboard k = Keyboard.current; return k != null && k.anyKey.wasPressedThisFrame; }
    // Continuous: held in any source (arrows, WASD, numpad, or stick/D-pad).
    public static bool Left {  get { return Held(Key.LeftArrow) || Held(Key.A) || Held(Key.Numpad4) || SL; } }
    public static bool DownHeld { get { return Held(Key.DownArrow) || Held(Key.S) || Held(Key.Numpad2) || SD; } }
    public static bool Right { get { return Held(Key.RightArrow) || Held(Key.D) || Held(Key.Numpad6) || SR; } }
    public static bool Up { get { return Held(Key.UpArrow) || Held(Key.W) || Held(Key.Numpad8) || SU; } }
    public static bool Fire {  get { return Held(Key.Space) || Held(Key.LeftCtrl) || Held(Key.RightCtrl) || trigR; } }
    public static bool Special { get { return Held(Key.LeftShift) || Held(Key.RightShift) || trigL; } }
    // Edge: pressed or crossed the digital threshold this frame.
    public static bool LeftDown {  get { return Down(Key.LeftArrow) || Down(Key.A) || Down(Key.Numpad4) || SL && !PL; } }
    public static bool DownDown { get { return Down(Key.DownArrow) || Down(Key.S) || Down(Key.Numpad2) || SD && !PD; } }
    public static bool RightDown { get { return Down(Key.RightArrow) || Down(Key.D) || Down(Key.Numpad6) || SR && !PR; } }
    public static bool UpDown { get { return Down(Key.UpArrow) || Down(Key.W) || Down(Key.Numpad8) || SU && !PU; } }
    // Edge: one-shot actions across all sources.
    public static bool FireDown {  get { return Down(Key.Space) || Down(Key.LeftCtrl) || Down(Key.RightCtrl) || trigR && !prevTrigR; } }
    public static bool SpecialDown { get { return Down(Key.LeftShift) || Down(Key.RightShift) || trigL && !prevTrigL; } }
    /// <summary>
    /// Through PadButton, Enter also answers to the pad's Start and Escape to Select. NumpadEnter
    /// has no pad mapping.
    /// </summary>
    public static bool Confirm { get { return Down(Key.Enter) || Down(Key.NumpadEnter); } }
    public static bool Back { get { return Down(Key.Escape); } }
    /// <summary>
    /// Needed separately because the south button maps to Space, not Enter.
    /// </summary>
    public static bool PadConfirm { get { Gamepad pad = Pad; return pad != null && pad.buttonSouth.wasPressedThisFrame; } }
    /// <summary>
    /// Also true for a left mouse click. Always false in scripted mode, even for injected keys.
    /// </summary>
    public static bool AnyKeyDown { get { return !Scripted && (SomeKeyDown() || MouseDown(0) || AnyPadDown()); } }

    static bool AnyPadDown() {
        Gamepad pad = Pad;
        if (pad == null) return false;
        // Scans every control on the current pad, so any button counts, not just the mapped ones.
        foreach (InputControl c in pad.allControls) {
            ButtonControl b = c as ButtonControl;
            if (b != null && b.wasPressedThisFrame && !(c is StickControl)) return true;
        }
        return false;
    }
}
