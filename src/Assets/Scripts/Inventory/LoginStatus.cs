/*
 * Tracks whether the player is logged in and how long they were away. The constructor binds
 * logoutAt to the "logout_at" entry of a reactive dictionary built from the source. BeginLogin
 * waits for the clock's first non-null time, computes the unplayed time since the stored logout
 * moment, clears that moment and sets the logged-in flag. Logout cancels any pending login, stamps
 * the logout time and clears the flag. The pending login subscription is held in a
 * SerialDisposable, so a later BeginLogin or Logout replaces it.
 */
using System;
using System.Collections.Generic;
using UniRx;
using ScottGarland;
using UniRx.Diagnostics;

public class LoginStatus : DisposableBase
{
	private static readonly Logger logger = new Logger("LoginStatus");

	private IClock clock;

	private IReactiveProperty<DateTimeOffset?> logoutAt;

	private ReactiveProperty<bool> isLoggedIn;

	private ReactiveProperty<TimeSpan?> unplayedTime;

	private SerialDisposable loginDisposable;

	public IReadOnlyReactiveProperty<bool> IsLoggedIn
	{
		get
		{
			return this.isLoggedIn;
		}
	}

	public IReactiveProperty<DateTimeOffset?> LogoutAt
	{
		get
		{
			return this.logoutAt;
		}
	}

	public IReadOnlyReactiveProperty<TimeSpan?> UnplayedTime
	{
		get
		{
			return this.unplayedTime;
		}
	}

	public LoginStatus(Dictionary<string, object> source, IClock clock)
	{
		this.clock = clock;
		ReactiveDictionary<string, object> data = source.ToReactiveDictionary<string, object>();
		this.logoutAt = data.ValueAsReactiveProperty("logout_at", null).SelectReactiveProperty<object, DateTimeOffset?>(MyValueConverterProvider.Default);
		this.isLoggedIn = new ReactiveProperty<bool>(false).AddTo(this.Disposables);
		this.unplayedTime = new ReactiveProperty<TimeSpan?>((TimeSpan?)null).AddTo(this.Disposables);
		this.loginDisposable = new SerialDisposable().AddTo(this.Disposables);
	}

	public void BeginLogin()
	{
		// A second BeginLogin while logged in only warns and leaves unplayedTime unchanged.
		if (this.isLoggedIn.Value)
		{
			LoginStatus.logger.Warning("already logged in", null);
			return;
		}
		LoginStatus.logger.Log("login started", null);
		// Clearing first disposes any earlier pending login before the new subscription is
		// created.
		this.loginDisposable.Disposable = null;
		this.loginDisposable.Disposable = (from x in this.clock.CurrentTime.TakeOne((DateTimeOffset? x) => x.HasValue)
		select x.Value).Subscribe(delegate(DateTimeOffset currentTime)
		{
			TimeSpan? value;
			if (this.logoutAt.Value != null)
			{
				// If logout was 3 hours before the current time, the unplayed time is 3 hours.
				value = new TimeSpan?(currentTime - this.logoutAt.Value.Value);
			}
			else
			{
				value = null;
			}
			// A clock behind the stored logout time would give a negative span, so the value is
			// clamped to zero.
			if (value != null && value.Value < TimeSpan.Zero)
			{
				value = new TimeSpan?(TimeSpan.Zero);
			}
			LoginStatus.logger.LogFormatLazy("unplayed time={0}", new object[]
			{
				value
			});
			this.unplayedTime.Value = value;
			// Clearing logoutAt means a later login with no logout in between yields null unplayed
			// time.
			this.logoutAt.Value = null;
			this.isLoggedIn.Value = true;
			LoginStatus.logger.Log("login finished", null);
		});
	}

	public void Logout()
	{
		this.loginDisposable.Disposable = null;
		this.SetLogoutAt();
		this.isLoggedIn.Value = false;
	}

	public void SetLogoutAt()
	{
		// With no clock time yet, nothing is logged and logoutAt keeps its previous value.
		DateTimeOffset? currentTime = this.clock.CurrentTime.Value;
		if (currentTime == null)
		{
			return;
		}
		DateTimeOffset value = this.clock.CurrentTime.Value.Value;
		LoginStatus.logger.LogFormatLazy("set logout at={0}", new object[]
		{
			value
		});
		this.logoutAt.Value = new DateTimeOffset?(value);
	}
}
