/// <summary>
/// Declares the server calls, one interface per area: users and their save data, events, spending
/// diamonds, and diamond purchases, with separate Android and iOS forms. Each call returns an
/// observable of a string, and most calls take the user id and token.
/// </summary>
public interface IUserApi
{
    IObservable<string> CreateUserAsync(string userName);
    IObservable<string> LoginAsync(string userId);
    IObservable<string> FindUserAsync(string userId, string token);
    IObservable<string> ChangeUserNameAsync(string userName, string userId, string token);
    IObservable<string> UploadDataAsync(string data, string userId, string token);
    IObservable<string> DownloadDataAsync(string exId, string userId, string token);
    IObservable<string> UpdateExIdAsync(string userId, string token);
}

public interface IEventApi
{
    IObservable<string> FindAsync(string userId, string token);
    IObservable<string> SaveAsync(string userId, string token, int eventId, int score);
    IObservable<string> GetRewardsAsync(int eventId);
}

public interface IDiamondConsumeApi
{
    IObservable<string> ConsumeAsync(int value, string userId, string token);
    IObservable<string> ConsumeFreeAsync(int value, string userId, string token);
}

/// <summary>
/// The Android form takes the signed purchase data and its signature, while the iOS form below
/// takes a single receipt.
/// </summary>
public interface IDiamondPurchaseApiAndroid
{
    IObservable<string> PurchaseAsync(string userId, string signedData, string signature, string token);
}

public interface IDiamondPurchaseApiIOS
{
    IObservable<string> PurchaseAsync(string userId, string receipt, string token);
}
