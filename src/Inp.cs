using System.Collections.Generic;
using UnityEngine;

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
    static readonly HashSet<UnityEngine.InputSystem.Key> inj = new HashSet<UnityEngine.InputSystem.Key>();
    static readonly HashSet<UnityEngine.InputSystem.Key> prev = new HashSet<UnityEngine.InputSystem.Key>();
    public static void Inject(params UnityEngine.InputSystem.Key[] keys) {
        inj.Clear();
        foreach (UnityEngine.InputSystem.Key k in keys) {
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
    static UnityEngine.InputSystem.Gamepad Pad
        => Scripted ? null : UnityEngine.InputSystem.Gamepad.current;

    // Gamepad equivalents of keyboard keys, so the Held()/Down() call sites
    // are unchanged: Space/LeftCtrl = south, LeftShift = east, Z = left
    // shoulder, X = north, C = right shoulder, P/Enter = start,
    // Escape = select.
    static UnityEngine.InputSystem.Controls.ButtonControl PadButton(UnityEngine.InputSystem.Gamepad p, UnityEngine.InputSystem.Key k) {
        switch (k) {
            case UnityEngine.InputSystem.Key.Space: case UnityEngine.InputSystem.Key.LeftCtrl: return p.buttonSouth;
            case UnityEngine.InputSystem.Key.LeftShift: return p.buttonEast;
            case UnityEngine.InputSystem.Key.Z:         return p.leftShoulder;
            case UnityEngine.InputSystem.Key.X:         return p.buttonNorth;
            case UnityEngine.InputSystem.Key.C:         return p.rightShoulder;
            case UnityEngine.InputSystem.Key.P: case UnityEngine.InputSystem.Key.Enter: return p.startButton;
            case UnityEngine.InputSystem.Key.Escape:    return p.selectButton;
        }
        // Keys without a pad equivalent answer from the keyboard alone.
        return null;
    }
    public static bool Held(UnityEngine.InputSystem.Key k) {
        // Injected keys are checked before Scripted, so they still register in headless mode.
        if (inj.Contains(k)) return true;
        if (Scripted) return false;
        UnityEngine.InputSystem.Keyboard kb = UnityEngine.InputSystem.Keyboard.current;
        if (kb != null && kb[k].isPressed) return true;
        UnityEngine.InputSystem.Gamepad pad = Pad;
        UnityEngine.InputSystem.Controls.ButtonControl b = pad != null ? PadButton(pad, k) : null;
        return b != null && b.isPressed;
    }
    public static bool Down(UnityEngine.InputSystem.Key k) {
        // An injected key is Down only on the first frame it appears after EndFrame. Kept
        // injected, it stays Held but never Down again.
        if (inj.Contains(k) && !prev.Contains(k)) return true;
        if (Scripted) return false;
        UnityEngine.InputSystem.Keyboard kb = UnityEngine.InputSystem.Keyboard.current;
        if (kb != null && kb[k].wasPressedThisFrame) return true;
        UnityEngine.InputSystem.Gamepad pad = Pad;
        UnityEngine.InputSystem.Controls.ButtonControl b = pad != null ? PadButton(pad, k) : null;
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
        UnityEngine.InputSystem.Gamepad pad = Pad;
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

        UnityEngine.InputSystem.Mouse m = UnityEngine.InputSystem.Mouse.current;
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
    static UnityEngine.InputSystem.Controls.ButtonControl Btn(int b) {
        UnityEngine.InputSystem.Mouse m = UnityEngine.InputSystem.Mouse.current;
        if (m == null) return null;
        // Any value other than 0 or 1 selects the middle button.
        return b == 1 ? m.rightButton : b == 0 ? m.leftButton : m.middleButton;
    }
    public static bool MouseHeld(int b) {
        if (Scripted) return false;
        UnityEngine.InputSystem.Controls.ButtonControl c = Btn(b);
        return c != null && c.isPressed;
    }
    public static bool MouseDown(int b) {
        if (Scripted) return false;
        UnityEngine.InputSystem.Controls.ButtonControl c = Btn(b);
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

    private static bool SomeKeyDown() { UnityEngine.InputSystem.Keyboard k = UnityEngine.InputSystem.Keyboard.current; return k != null && k.anyKey.wasPressedThisFrame; }
    // Continuous: held in any source (arrows, WASD, numpad, or stick/D-pad).
    public static bool Left {  get { return Held(UnityEngine.InputSystem.Key.LeftArrow) || Held(UnityEngine.InputSystem.Key.A) || Held(UnityEngine.InputSystem.Key.Numpad4) || SL; } }
    public static bool DownHeld { get { return Held(UnityEngine.InputSystem.Key.DownArrow) || Held(UnityEngine.InputSystem.Key.S) || Held(UnityEngine.InputSystem.Key.Numpad2) || SD; } }
    public static bool Right { get { return Held(UnityEngine.InputSystem.Key.RightArrow) || Held(UnityEngine.InputSystem.Key.D) || Held(UnityEngine.InputSystem.Key.Numpad6) || SR; } }
    public static bool Up { get { return Held(UnityEngine.InputSystem.Key.UpArrow) || Held(UnityEngine.InputSystem.Key.W) || Held(UnityEngine.InputSystem.Key.Numpad8) || SU; } }
    public static bool Fire {  get { return Held(UnityEngine.InputSystem.Key.Space) || Held(UnityEngine.InputSystem.Key.LeftCtrl) || Held(UnityEngine.InputSystem.Key.RightCtrl) || trigR; } }
    public static bool Special { get { return Held(UnityEngine.InputSystem.Key.LeftShift) || Held(UnityEngine.InputSystem.Key.RightShift) || trigL; } }
    // Edge: pressed or crossed the digital threshold this frame.
    public static bool LeftDown {  get { return Down(UnityEngine.InputSystem.Key.LeftArrow) || Down(UnityEngine.InputSystem.Key.A) || Down(UnityEngine.InputSystem.Key.Numpad4) || SL && !PL; } }
    public static bool DownDown { get { return Down(UnityEngine.InputSystem.Key.DownArrow) || Down(UnityEngine.InputSystem.Key.S) || Down(UnityEngine.InputSystem.Key.Numpad2) || SD && !PD; } }
    public static bool RightDown { get { return Down(UnityEngine.InputSystem.Key.RightArrow) || Down(UnityEngine.InputSystem.Key.D) || Down(UnityEngine.InputSystem.Key.Numpad6) || SR && !PR; } }
    public static bool UpDown { get { return Down(UnityEngine.InputSystem.Key.UpArrow) || Down(UnityEngine.InputSystem.Key.W) || Down(UnityEngine.InputSystem.Key.Numpad8) || SU && !PU; } }
    // Edge: one-shot actions across all sources.
    public static bool FireDown {  get { return Down(UnityEngine.InputSystem.Key.Space) || Down(UnityEngine.InputSystem.Key.LeftCtrl) || Down(UnityEngine.InputSystem.Key.RightCtrl) || trigR && !prevTrigR; } }
    public static bool SpecialDown { get { return Down(UnityEngine.InputSystem.Key.LeftShift) || Down(UnityEngine.InputSystem.Key.RightShift) || trigL && !prevTrigL; } }
    /// <summary>
    /// Through PadButton, Enter also answers to the pad's Start and Escape to Select. NumpadEnter
    /// has no pad mapping.
    /// </summary>
    public static bool Confirm { get { return Down(UnityEngine.InputSystem.Key.Enter) || Down(UnityEngine.InputSystem.Key.NumpadEnter); } }
    public static bool Back { get { return Down(UnityEngine.InputSystem.Key.Escape); } }
    /// <summary>
    /// Needed separately because the south button maps to Space, not Enter.
    /// </summary>
    public static bool PadConfirm { get { UnityEngine.InputSystem.Gamepad pad = Pad; return pad != null && pad.buttonSouth.wasPressedThisFrame; } }
    /// <summary>
    /// Also true for a left mouse click. Always false in scripted mode, even for injected keys.
    /// </summary>
    public static bool AnyKeyDown { get { return !Scripted && (SomeKeyDown() || MouseDown(0) || AnyPadDown()); } }

    static bool AnyPadDown() {
        UnityEngine.InputSystem.Gamepad pad = Pad;
        if (pad == null) return false;
        // Scans every control on the current pad, so any button counts, not just the mapped ones.
        foreach (UnityEngine.InputSystem.InputControl c in pad.allControls) {
            UnityEngine.InputSystem.Controls.ButtonControl b = c as UnityEngine.InputSystem.Controls.ButtonControl;
            if (b != null && b.wasPressedThisFrame && !(c is UnityEngine.InputSystem.Controls.StickControl)) return true;
        }
        return false;
    }
}
