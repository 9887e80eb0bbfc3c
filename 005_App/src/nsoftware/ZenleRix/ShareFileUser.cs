/*
 * Wraps an engine user record behind settable properties, forwarding each get and set to the
 * matching engine method and rethrowing engine errors as ZenleRixException. Internal code can
 * supply the wrapped object and reach it again through Unwrap. Dispose releases the object and
 * clears the field, after which property access throws an unwrapped NullReferenceException.
 */
using System;

namespace nsoftware.ZenleRix {
public class ShareFileUser : IDisposable, ICloneable, App.Crypto.IDescribableProps
{
	private App.Crypto.RawShareUser obj;

	public ShareFileUser() {
		obj = new App.Crypto.RawShareUser();
	}

	/// <summary>
	/// The given object is stored as is, not copied, so the caller and this wrapper share one
	/// instance and changes through either appear in both.
	/// </summary>
	internal ShareFileUser(App.Crypto.RawShareUser obj) {
		this.obj = obj;
	}

	/// <summary>
	/// Returns the very instance the properties read and write, not a copy.
	/// </summary>
	internal App.Crypto.RawShareUser Unwrap() {
		return obj;
	}

	/// <summary>
	///   The company of the user.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string Company { 
		
		get {
			try {
				return obj.GetCompany();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				// The value is not checked here, so null or empty strings reach the engine as
				// given.
				obj.SetCompany((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The creation date of the user.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string CreationDate { 
		
		get {
			try {
				return obj.GetCreationDate();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The email address of the user.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string Email { 
		
		get {
			try {
				return obj.GetEmail();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				obj.SetEmail((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The first name of the user.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string FirstName { 
		
		get {
			try {
				return obj.GetFirstName();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				obj.SetFirstName((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The ID of the user.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string Id { 
		
		get {
			try {
				return obj.GetId();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The last name of the user.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string LastName { 
		
		get {
			try {
				return obj.GetLastName();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				obj.SetLastName((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	public void Dispose() {
		// If the engine object is not IDisposable, only the reference is dropped. A second Dispose
		// call does nothing, because obj is already null and the first test fails.
		if (((object)obj != null) && ((object)obj is IDisposable)) {
			((IDisposable)(object)obj).Dispose();
		}
		obj = null;
	}

	/// <summary>
	/// The new wrapper holds its own returned object, so disposing one wrapper leaves the other's
	/// field intact.
	/// </summary>
	public Object Clone() {
		return new ShareFileUser((App.Crypto.RawShareUser) obj.Clone());
	}

	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps() {
		// Returns an empty array rather than null when the object is not describable, and also
		// after Dispose, since null fails the is-test.
		return ((object) obj is App.Crypto.IDescribableProps ? ((App.Crypto.IDescribableProps)(object) obj).GetDescriptiveProps() : new string[]{});
	}

	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	public bool GetShouldSerialize() {
		// After Dispose this yields false for the same reason.
		return ((object)obj is App.Crypto.IDescribableProps && ((App.Crypto.IDescribableProps)(object) obj).GetShouldSerialize());
	}
}
}
