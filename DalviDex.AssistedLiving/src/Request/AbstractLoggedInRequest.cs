using System;
using System.Threading.Tasks;
using SharedCore.Exceptions;
using SharedCore.Request;
using SharedCore.Response;

namespace DalviDex.AssistedLiving.Request
{
/// <summary>
/// The abstract AbstractLoggedInRequest.
/// </summary>
/// <typeparam name="R">The 1st type parameter.</typeparam>
public abstract class AbstractLoggedInRequest<R> : AbstractActivatedLicenseRequest<R, IAssistedLivingSupportedCore> where R : AbstractResponse
{

  /// <summary>
  /// The base checks run first so their failures are reported before the login check.
  /// </summary>
  protected override async Task VerifyPreconditions()
  {
    await base.VerifyPreconditions();

    // Requests from subclasses fail with NOT_CURRENTLY_LOGGED_IN unless a user is authorized.
    if (!Core.AssistedLivingManager.Authorization.IsAuthorized)
      throw new SharedCoreException(
              SharedCoreErrorCode.NOT_CURRENTLY_LOGGED_IN);
  }
}

/// <summary>
/// The abstract AbstractLoggedInRequest.
/// </summary>
/// <typeparam name="R">The 1st type parameter.</typeparam>
/// <typeparam name="C">The 2nd type parameter.</typeparam>
public abstract class AbstractLoggedInRequest<R, C> : AbstractActivatedLicenseRequest<R, C>
  where R : AbstractResponse where C : IAssistedLivingSupportedCore
{
  /// <summary>
  /// Same check as the single-parameter form, for requests that also name their core type.
  /// </summary>
  protected override async Task VerifyPreconditions ()
  {
    await base.VerifyPreconditions();
    
    if (!Core.AssistedLivingManager.Authorization.IsAuthorized)
      throw new SharedCoreException (
              SharedCoreErrorCode.NOT_CURRENTLY_LOGGED_IN);
  }
}
}
