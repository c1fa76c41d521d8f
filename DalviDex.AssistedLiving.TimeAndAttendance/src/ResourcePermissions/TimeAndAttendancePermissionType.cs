/*
 * Defines a fixed set of time-and-attendance permissions as static instances and hands all of them
 * to a permission manager in one call. Each instance is built from a parsed id, its own field name
 * taken with nameof, and a default state passed through to ResourcePermission.
 * RegisterPermisstionTypes has to run before the manager knows about any of these permissions, and
 * it adds whatever GetAll returns for this type.
 */
using System;
using SharedCore.ResourcePermissions;
using SharedCore.ResourcePermissions.Model;

namespace DalviDex.AssistedLiving.TimeAndAttendance.ResourcePermissions
{
	/// <summary>
	/// The constructor adds nothing beyond the base call, so the type's main job here is to be the
	/// type argument GetAll is asked for during registration.
	/// </summary>
	public class TimeAndAttendancePermissionType : ResourcePermission
	{
		public TimeAndAttendancePermissionType(Guid id, string name, bool defaultState) : base(id, name, defaultState)
		{ }

		/// <summary>
		/// The ids are parsed from string literals when the type is first used, so a malformed
		/// literal would make Guid.Parse throw during static initialization and surface as a
		/// TypeInitializationException on first access. nameof keeps each registered name equal to
		/// its field name, so renaming a field also renames the permission.
		/// </summary>
		public static readonly TimeAndAttendancePermissionType TimeAndAttendance = new TimeAndAttendancePermissionType(Guid.Parse("cbf18831-285e-4621-80d9-a61300d8261b"), nameof(TimeAndAttendance), false);
		public static readonly TimeAndAttendancePermissionType PlannedTimeAndAttendance = new TimeAndAttendancePermissionType(Guid.Parse("12fab4fa-ae98-4f58-bb5c-a61300d82cc5"), nameof(PlannedTimeAndAttendance), false);
		/// <summary>
		/// Default states differ by group: this one and the workshift edit and end permissions pass
		/// true, while the two general access permissions above and the approval that must not
		/// contain validation errors pass false.
		/// </summary>
		public static readonly TimeAndAttendancePermissionType AllowApproveWorkshiftWithValidationErrors = new TimeAndAttendancePermissionType(Guid.Parse("ffee6e00-d7ff-4599-b61c-a6fa00ae36a5"), nameof(AllowApproveWorkshiftWithValidationErrors), true);
		public static readonly TimeAndAttendancePermissionType AllowApproveWorkshiftMustNotContainValidationErrors = new TimeAndAttendancePermissionType(Guid.Parse("9e075f56-5470-4df0-a8d9-a9ed00c91113"), nameof(AllowApproveWorkshiftMustNotContainValidationErrors), false);
		public static readonly TimeAndAttendancePermissionType AllowEditWorkshift = new TimeAndAttendancePermissionType(Guid.Parse("323eacfd-942e-48a0-ac0f-a6fa00adf87f"), nameof(AllowEditWorkshift), true);
		public static readonly TimeAndAttendancePermissionType AllowEndWorkshift = new TimeAndAttendancePermissionType(Guid.Parse("599bbdbf-66d5-432f-8e98-a6fa00ae308f"), nameof(AllowEndWorkshift), true);

		/// <summary>
		/// The six client-activity permissions from here through editing start and end times all
		/// default to true, while the two NFC permissions below default to false.
		/// </summary>
		public static readonly TimeAndAttendancePermissionType AllowStartClientActivity = new TimeAndAttendancePermissionType(Guid.Parse("ba43bd16-2803-4cdd-bcb0-a6fa00ae03d9"), nameof(AllowStartClientActivity), true);
		public static readonly TimeAndAttendancePermissionType AllowStartClientActivityWithoutRecipt = new TimeAndAttendancePermissionType(Guid.Parse("4da690cc-0548-4c78-961f-a6fa00ae0aa8"), nameof(AllowStartClientActivityWithoutRecipt), true);
		public static readonly TimeAndAttendancePermissionType AllowCreateClientActivityNotes = new TimeAndAttendancePermissionType(Guid.Parse("68df8f3b-c6b3-4396-8f8d-a6fa00ae1772"), nameof(AllowCreateClientActivityNotes), true);
		public static readonly TimeAndAttendancePermissionType AllowEndClientActivityWithoutRecipt = new TimeAndAttendancePermissionType(Guid.Parse("28708cc1-326c-4c11-b0dd-a6fa00ae1d4b"), nameof(AllowEndClientActivityWithoutRecipt), true);
		public static readonly TimeAndAttendancePermissionType AllowEditEndedClientActivity = new TimeAndAttendancePermissionType(Guid.Parse("7da57c9c-72fd-476a-8dd2-a6fa00ae2333"), nameof(AllowEditEndedClientActivity), true);
		public static readonly TimeAndAttendancePermissionType AllowEditEndedClientActivityStartEndTime = new TimeAndAttendancePermissionType(Guid.Parse("abc0cbdb-3948-4c8d-889e-a6fa00ae29ae"), nameof(AllowEditEndedClientActivityStartEndTime), true);
		public static readonly TimeAndAttendancePermissionType AllowStartActivityWithNFC = new TimeAndAttendancePermissionType(Guid.Parse("ec2374a4-aa13-4396-8010-a833008ff190"), nameof(AllowStartActivityWithNFC), false);
		public static readonly TimeAndAttendancePermissionType AllowEndActivityWithNFC = new TimeAndAttendancePermissionType(Guid.Parse("1ed9ccce-34eb-45cf-860d-a833009052ee"), nameof(AllowEndActivityWithNFC), false);

		/// <summary>
		/// The three resource-activity permissions all default to false.
		/// </summary>
		public static readonly TimeAndAttendancePermissionType AllowStartResourceActivity = new TimeAndAttendancePermissionType(Guid.Parse("ab4e2767-85a3-453b-bb53-a9ed00cc29de"), nameof(AllowStartResourceActivity), false);
		public static readonly TimeAndAttendancePermissionType AllowEditEndedResourceActivity = new TimeAndAttendancePermissionType(Guid.Parse("3cffb21f-d759-4b25-a56e-a9ed00cc337f"), nameof(AllowEditEndedResourceActivity), false);
		public static readonly TimeAndAttendancePermissionType AllowEditEndedResourceActivityStartEndTime = new TimeAndAttendancePermissionType(Guid.Parse("05869812-5a38-488b-9e6f-a9ed00cc38ae"), nameof(AllowEditEndedResourceActivityStartEndTime), false);

		/// <summary>
		/// Loops over GetAll for this type and registers each result with the given manager, one
		/// call per permission. The method keeps no state of its own, so calling it again repeats
		/// every registration, and what happens to duplicates is up to the manager.
		/// </summary>
		public static void RegisterPermisstionTypes(IPermissionManager permissionManager)
		{
			foreach (TimeAndAttendancePermissionType type in GetAll<TimeAndAttendancePermissionType>())
			{
				permissionManager.RegisterPermission(type);
			}
		}
	}
}
