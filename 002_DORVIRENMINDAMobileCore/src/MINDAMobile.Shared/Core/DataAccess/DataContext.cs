/*
 * Wraps one SQLite connection and hands it to a set of per-table query services, each paired with
 * one of five static lock objects that decide which services serialize against one another. Most
 * services share the context lock, while holding pen and recent activity, notes and categories,
 * logs, and saved sessions each have their own lock. The two public methods take several of these
 * locks in a fixed order, so work run through them excludes any service that uses the same lock
 * objects for its own calls. Because the locks are static, they are shared by every DataContext
 * instance, even when each instance opens its own connection.
 */
using System;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services.Query;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services;

public class DataContext
{
	/// <summary>
	/// Sets no connection and leaves every service property null; since the properties are virtual,
	/// a subclass can supply its own services through this path.
	/// </summary>
	public DataContext()
	{
	}

	/// <summary>
	/// The connection comes from the definition and is passed to every service, so all services on
	/// one context share a single SQLite connection.
	/// </summary>
	public DataContext(IDatabaseDefinition databaseDefinition)
	{
		// Create the connection
		_connection = databaseDefinition.CreateDatabaseConnection();

		// Initialize each service
		Herds = new HerdQueryService(_connection, _contextLock);
		SemenBatches = new SemenBatchQueryService(_connection, _contextLock);
		Animals = new AnimalsQueryService(_connection, _contextLock);
		AnimalEvents = new AnimalEventsQueryService(_connection, _contextLock);
		CowsToMate = new CowsToMateQueryService(_connection, _contextLock);
		Farms = new FarmsQueryService(_connection, _contextLock);
		Paddocks = new PaddocksQueryService(_connection, _contextLock);
		PastureCovers = new PastureCoversQueryService(_connection, _contextLock);
		TreatmentTypes = new TreatmentTypeQueryService(_connection, _contextLock);
		DiagnosisTypes = new DiagnosisTypeQueryService(_connection, _contextLock);
		HealthRecords = new HealthRecordsQueryService(_connection, _contextLock);
		CommonTreatments = new CommonTreatmentQueryService(_connection, _contextLock);
		Matings = new MatingsQueryService(_connection, _contextLock);
		RemovalReasons = new RemovalReasonQueryService(_connection, _contextLock);
        NaitDetails = new NaitDetailsQueryService(_connection, _contextLock);
		AvailableEids = new AvailableEidsQueryService(_connection, _contextLock);
		MindaEnums = new MindaEnumQueryService(_connection, _contextLock);
		Groups = new GroupsQueryService(_connection, _contextLock);
		LastSyncStatus = new LastSyncStatusQueryService(_connection, _contextLock);
		EventBatches = new EventBatchQueryService(_connection, _contextLock);
		Checklists = new ChecklistsQueryService(_connection, _contextLock);
        Notifications = new NotificationsQueryService(_connection, _contextLock);
        HerdAudits = new HerdAuditsQueryService(_connection, _contextLock);
        NaitOnlyAnimals = new NaitOnlyAnimalsQueryService(_connection, _contextLock);
        WearableEvents = new WearableEventQueryService(_connection, _contextLock);
        // HoldingPen and RecentActivity share the holding pen lock, so they serialize with each
        // other and with the transaction methods, but not with services on the context lock.
        HoldingPen = new HoldingPenQueryService(_connection, _holdingPenLock);
        // Logs and SavedSession each get a lock of their own, which RunInTransaction does not
        // take, so log and session work can go ahead while a transaction holds the other three
        // locks.
        Logs = new LoggingQueryService(_connection, _logLock);
        SavedSession = new SavedSessionQueryService(_connection, _sessionLock);
        AnimalNotes = new AnimalNoteQueryService(_connection, _notesLock);
        Categories = new CategoryQueryService(_connection, _notesLock);
        NaitOnly = new NaitOnlyQueryService(_connection, _contextLock);
        RecentActivity = new RecentActivityQueryService(_connection, _holdingPenLock);
    }

	/// <summary>
	/// Set only by the definition constructor; every service and both public methods go through
	/// this one connection.
	/// </summary>
	private SQLiteConnection _connection;

	public virtual HerdQueryService Herds { get; private set; }
	public virtual SemenBatchQueryService SemenBatches { get; private set; }
	public virtual AnimalsQueryService Animals { get; private set; }
	public virtual NaitOnlyAnimalsQueryService NaitOnlyAnimals { get; private set; }
	public virtual AnimalEventsQueryService AnimalEvents { get; private set; }
	public virtual CowsToMateQueryService CowsToMate { get; private set; }
	public virtual FarmsQueryService Farms { get; private set; }
	public virtual PaddocksQueryService Paddocks { get; private set; }
	public virtual PastureCoversQueryService PastureCovers { get; private set; }
	public virtual DiagnosisTypeQueryService DiagnosisTypes { get; private set; }
	public virtual TreatmentTypeQueryService TreatmentTypes { get; private set; }
	public virtual HealthRecordsQueryService HealthRecords { get; private set; }
	public virtual CommonTreatmentQueryService CommonTreatments { get; private set; }
	public virtual MatingsQueryService Matings { get; private set; }
	public virtual RemovalReasonQueryService RemovalReasons { get; private set; }
	public virtual NaitDetailsQueryService NaitDetails { get; private set; }
	public virtual AvailableEidsQueryService AvailableEids { get; private set; }
	public virtual MindaEnumQueryService MindaEnums { get; private set; }
	public virtual GroupsQueryService Groups { get; private set; }
	public virtual LastSyncStatusQueryService LastSyncStatus { get; private set; }
	public virtual EventBatchQueryService EventBatches { get; private set; }
	public virtual ChecklistsQueryService Checklists { get; private set; }
	public virtual NotificationsQueryService Notifications { get; private set; }
	public virtual HerdAuditsQueryService HerdAudits { get; private set; }
	public virtual LoggingQueryService Logs { get; private set; }
    public virtual SavedSessionQueryService SavedSession { get; private set; }
    public virtual HoldingPenQueryService HoldingPen { get; private set; }
    public virtual AnimalNoteQueryService AnimalNotes { get; private set; }
    public virtual CategoryQueryService Categories { get; private set; }
    public virtual NaitOnlyQueryService NaitOnly { get; private set; }
    public virtual RecentActivityQueryService RecentActivity { get; private set; }
    public virtual WearableEventQueryService WearableEvents { get; private set; }

    /// <summary> Locks all the database tables (that are used within write operations), use to prevent white-screen of death when syncing</summary>
    private static readonly object _contextLock = new object();
    /// <summary>
    /// Static like the context lock, so these locks are held across all DataContext instances
    /// rather than per instance.
    /// </summary>
    private static readonly object _logLock = new object();
    private static readonly object _sessionLock = new object();
    private static readonly object _holdingPenLock = new object();
    private static readonly object _notesLock = new object();

    /// <summary>
    /// Takes the context, holding pen and notes locks in the same order as RunWithDatabaseLock, so
    /// these two methods cannot deadlock against each other by grabbing them in opposite orders.
    /// </summary>
    public void RunInTransaction(Action action, bool rethrow = false)
    {
        lock (_contextLock)
        {
            lock (_holdingPenLock)
            {
                lock (_notesLock)
                {
                    try
                    {
                        // SQLite-net's RunInTransaction commits when the action returns and rolls
                        // back if it throws, so the action's writes apply together or not at all.
                        _connection.RunInTransaction(action);
                    }
                    catch (Exception ex)
                    {
                        // With rethrow false the failure is only logged and the caller carries on
                        // as if the call returned normally; pass true to have the original
                        // exception surface with its stack intact.
                        LogHelper.Error("RunInTransaction", $"failed for reason {ex.Message}");
                        if (rethrow)
                        {
                            throw;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds all five locks, including log and session, but opens no transaction, so writes inside
    /// the action are not rolled back together if it fails.
    /// </summary>
    public void RunWithDatabaseLock(Action action)
    {
        lock (_contextLock)
        {
            lock (_holdingPenLock)
            {
                lock (_notesLock)
                {
                    lock (_logLock)
                    {
                        lock (_sessionLock)
                        {
                            // A null action still briefly takes and releases all five locks before
                            // returning.
                            if (action is null)
                                return;

                            // Runs while every lock is held, so no service call that uses these
                            // lock objects can interleave with it.
                            action();
                        }
                    }
                }
            }
        }
    }
}
