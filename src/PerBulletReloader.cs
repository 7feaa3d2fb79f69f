/// <summary>
/// Adds one round per reload and keeps chaining reloads while CanReload holds; firing can interrupt
/// it.
/// </summary>
public class PerBulletReloader : WeaponReloader {
    public override bool CanInterrupt {
        get { return true; }
    }

    protected override void OnReloaded() {
        weapon.Ammo++;

        if (CanReload()) {
            Reload();
        }
    }
}
