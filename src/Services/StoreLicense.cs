using System.Runtime.InteropServices;
using System.Windows.Interop;
using CommunityToolkit.Mvvm.ComponentModel;
using Windows.Services.Store;
using WinRT.Interop;

using BravoTra.Diagnostics;

namespace IslandGolf.Services;

/// <summary>
/// Whether the full game is owned: the Microsoft Store's licence in the Store build, the
/// activated key (<see cref="DirectLicence"/>) in the website build. Unowned is the free trial.
/// </summary>
public partial class StoreLicense : ObservableObject
{
    private const int ErrorInsufficientBuffer = 122;

    private readonly DirectLicence _direct;

    /// <summary>The full game; false while playing the 3-hole free trial.</summary>
    [ObservableProperty]
    public partial bool IsFull { get; private set; }

    public StoreLicense(DirectLicence direct) => _direct = direct;

    /// <summary>True when running with MSIX package identity (the Store build).</summary>
    public static bool IsPackaged { get; } = HasPackageIdentity();

    /// <summary>Reads the licence again; an error leaves the game as it was.</summary>
    public async Task RefreshAsync()
    {
        try
        {
            IsFull = IsPackaged ? await StoreOwnsAsync() : await _direct.IsActivatedAsync();
        }
        catch (Exception ex)
        {
            AppLog.Warn("The licence couldn't be read", ex);
        }
    }

    /// <summary>Buys the full game: the Store's dialog, or the activation window of the website build.</summary>
    public async Task<PurchaseOutcome> PurchaseAsync(System.Windows.Window owner)
    {
        if (!IsPackaged)
        {
            bool activated = new ActivationWindow(_direct) { Owner = owner }.ShowDialog() == true;
            await RefreshAsync();
            return activated ? PurchaseOutcome.Purchased : PurchaseOutcome.Cancelled;
        }

        try
        {
            PurchaseOutcome outcome = await StorePurchaseAsync(new WindowInteropHelper(owner).Handle);
            await RefreshAsync();
            return outcome;
        }
        catch (Exception ex)
        {
            AppLog.Warn("The purchase failed", ex);
            return PurchaseOutcome.Failed;
        }
    }

    private static async Task<bool> StoreOwnsAsync()
    {
        StoreAppLicense licence = await StoreContext.GetDefault().GetAppLicenseAsync();
        return licence.IsActive && !licence.IsTrial;
    }

    private static async Task<PurchaseOutcome> StorePurchaseAsync(IntPtr owner)
    {
        StoreContext context = StoreContext.GetDefault();
        InitializeWithWindow.Initialize(context, owner);
        StoreProductResult app = await context.GetStoreProductForCurrentAppAsync();
        if (app.Product is null) return PurchaseOutcome.NotAvailable;

        StorePurchaseResult result = await app.Product.RequestPurchaseAsync();
        AppLog.Info($"Store purchase: {result.Status}");
        return result.Status switch
        {
            StorePurchaseStatus.Succeeded or StorePurchaseStatus.AlreadyPurchased => PurchaseOutcome.Purchased,
            StorePurchaseStatus.NotPurchased => PurchaseOutcome.Cancelled,
            _ => PurchaseOutcome.Failed,
        };
    }

    private static bool HasPackageIdentity()
    {
        try
        {
            uint length = 0;
            return GetCurrentPackageFullName(ref length, IntPtr.Zero) == ErrorInsufficientBuffer;
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            return false;
        }
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFullName(ref uint packageFullNameLength, IntPtr packageFullName);
}
