using System;

namespace nsoftware.ZenleRix {
public class ShareFileItem : IDisposable, ICloneable, App.Crypto.IDescribableProps
{
	private App.Crypto.ItemInfo2 obj;

	public ShareFileItem() {
		obj = new App.Crypto.ItemInfo2();
	}

	/// <summary>
	/// Adopts the given engine object as is, without copying it, so this wrapper's Dispose will
	/// dispose that shared instance.
	/// </summary>
	internal ShareFileItem(App.Crypto.ItemInfo2 obj) {
		this.obj = obj;
	}

	/// <summary>
	/// Hands back the very engine object this wrapper holds, so changes made through it show up in
	/// these properties.
	/// </summary>
	internal App.Crypto.ItemInfo2 Unwrap() {
		return obj;
	}

	/// <summary>
	///   The creation date of the file/folder.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string CreationDate { 
		
		get {
			// Only engine errors are rewrapped as ZenleRixException; any other exception
			// reaches the caller unchanged. Every accessor below follows this pattern.
			try {
				return obj.GetCreationDate();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The first name of the user who created the file/folder.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string CreatorFirstName { 
		
		get {
			try {
				return obj.GetCreatorFirstName();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The last name of the user who created the file/folder.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string CreatorLastName { 
		
		get {
			try {
				return obj.GetCreatorLastName();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The text description of the file/folder.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string Description { 
		
		get {
			try {
				return obj.GetDescription();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				obj.SetDescription((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The expiration date of the file/folder.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string ExpirationDate { 
		
		get {
			try {
				return obj.GetExpirationDate();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				obj.SetExpirationDate((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The ID of the file/folder.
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
	///   The name of the file or folder.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string Name { 
		
		get {
			try {
				return obj.GetName();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				obj.SetName((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The ID of the parent folder containing the file or folder.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string ParentId { 
		
		get {
			try {
				return obj.GetParentId();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				obj.SetParentId((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The path of the file/folder.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute("")]
	public string Path { 
		
		get {
			try {
				return obj.GetPath();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
		set {
			try {
				obj.SetPath((string)value);
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The size of the file in bytes.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute(0)]
	public long Size { 
		
		get {
			try {
				return obj.GetSize();
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	///   The type of the item returned.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute(ShareFileItemTypes.sfitFile)]
	public ShareFileItemTypes Type { 
		
		get {
			try {
				// The engine's numeric type is cast straight to the enum, so a value with no named
				// member passes through unchecked.
				return (ShareFileItemTypes)(obj.GetItemType());
			} catch (App.Crypto.EngineException e) { throw new ZenleRixException(e); }
		}
		
	}

	/// <summary>
	/// Disposes the engine object only when it implements IDisposable, then drops the reference. A
	/// second call finds obj null and does nothing, but any property read afterwards dereferences
	/// null.
	/// </summary>
	public void Dispose() {
		if (((object)obj != null) && ((object)obj is IDisposable)) {
			((IDisposable)(object)obj).Dispose();
		}
		obj = null;
	}

	public Object Clone() {
		// The copy wraps whatever the engine object's Clone returns; the cast throws if that is
		// not an ItemInfo2.
		return new ShareFileItem((App.Crypto.ItemInfo2) obj.Clone());
	}

	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	public string[] GetDescriptiveProps() {
		// Falls back to an empty array when the engine object lacks the interface, which includes
		// after Dispose has nulled it.
		return ((object) obj is App.Crypto.IDescribableProps ? ((App.Crypto.IDescribableProps)(object) obj).GetDescriptiveProps() : new string[]{});
	}

	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	public bool GetShouldSerialize() {
		// Yields false rather than throwing when the engine object lacks the interface or is null.
		return ((object)obj is App.Crypto.IDescribableProps && ((App.Crypto.IDescribableProps)(object) obj).GetShouldSerialize());
	}
}
}
