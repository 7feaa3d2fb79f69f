/// <summary>
/// Fills the magazine in one reload by adding AmmoCapacity minus Ammo; it can't be interrupted.
/// </summary>
public class PerMagazineReloader : WeaponReloader {
    public override bool CanInterrupt {
        get { return false; }
    }

    protected override void OnReloaded() {
        weapon.Ammo += weapon.AmmoCapacity - weapon.Ammo;
    }
}
