namespace App.Payments.Enum;

public enum InAppPurchaseState
{
  ErrorXamarin = -2,

  CanceledXamarin = -3,

  AlreadyOwned = -5,

  // Error connecting to store api
  ConnectionError = -6,

  PurchaseError = -7,

  // IOS does not allow purchases.
  PrivacyErrorIOS = -9,

  // IOS application is in background.
  OverlayInBackgroundSceneIOS = -10,

  AppleTermsConditionsChanged = -11,
}
