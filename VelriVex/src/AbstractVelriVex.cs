/*
 * Gives the shared app UI base a static Core property typed as RenritoPhoneCoreApi. It reads the
 * base Core and throws when that holds another type. The constructor only passes the api on to the
 * base.
 */
using System;
using SharedResources.Resources;
using SharedUI;
using TellaRen;

namespace VelriVex
{
    /// <summary>
    /// Shared UI base that exposes Core typed as RenritoPhoneCoreApi.
    /// </summary>
    public abstract class AbstractVelriVex : SharedAppUI
    {
        // --------------------------------------------------
        // definitions
        // --------------------------------------------------

        public static new RenritoPhoneCoreApi Core
        {
            get
            {
                if (BaseAppUI.Core is RenritoPhoneCoreApi core)
                    return core;
                // A null Core also ends up here, because the type pattern never matches null.
                throw new InvalidCastException();
            }
        }

        // --------------------------------------------------
        // implementation
        // --------------------------------------------------

        public AbstractVelriVex(RenritoPhoneCoreApi api) : base(api)
        {

        }

    }
}
