using System.Collections;
using UnityEngine;

/// <summary>
/// Знает о структуре WeaponSystem.
/// Работает с любым WeaponSystem.
/// </summary>
public abstract class WeaponReloader : MonoBehaviour, IWeaponReloader
{
    [SerializeField]
    private float reloadTime;

    /// <summary>
    /// Weapon owning this component.
    /// </summary>
    protected IWeaponAccess weapon;

    // Состояние
    /// <summary>
    /// Корутина перезарядки.
    /// Объект - состояние.
    /// </summary>
    private Coroutine reloadingCoroutine;
    public abstract bool CanInterrupt { get; }

    protected abstract void OnReloaded();

    public bool IsReload => reloadingCoroutine != null;


    private void Start()
    {
        weapon = GetComponent<IWeaponAccess>();
    }

    private void OnDisable()
    {
        // Clears the handle when the component is switched off; otherwise IsReload could stay true
        // after its coroutine stops.
        Interrupt();
    }

    /// <summary>
    /// Checks if the weapon can reload and if the process of
    /// reloading is not already underway.
    /// </summary>
    /// <returns></returns>
    public bool CanReload()
    {
        if (IsReload) {
            return false;
        }

        if (weapon.IsMagazineFull) {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Does not check CanReload itself; the observer is notified before the timer starts.
    /// </summary>
    public void Reload()
    {
        weapon.Observer.OnWeaponReload();
        reloadingCoroutine = StartCoroutine(Reloading());
    }


    public void Interrupt()
    {
        if (reloadingCoroutine != null) {
            StopCoroutine(reloadingCoroutine);
            reloadingCoroutine = null;
        }
    }

    private IEnumerator Reloading()
    {
        // Waits in real time, so the reload length is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(reloadTime);

        // Cleared before OnReloaded, so IsReload already reads false inside it.
        reloadingCoroutine = null;
        OnReloaded();
    }
}
