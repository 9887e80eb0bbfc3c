/*
 * Runs CloudEngine operations against a named bucket: each public method except TryOpen first
 * passes the bucket to _9yB, then makes one engine call. Methods that act on a single item fill an
 * ItemInfo through _qw and make it the only entry of _vsB before that call.
 */
namespace App.Crypto {
	internal class DirectoryListing : CloudEngine {
		private TransferClient client;

		public DirectoryListing(object owner, object events, TransferClient client) : base(owner, events) {
			this.client = client;
		}

		public void DeleteItem(string bucket) {
			this._9yB(bucket);
			this._jY();
		}

		public void DownloadItem(string bucket) {
			ItemInfo tmp = new ItemInfo();
			this._qw("", bucket, "", tmp);
			// _vsB is cleared first so the following call sees exactly this one item and nothing
			// left from earlier operations.
			this._vsB().Clear(); this._vsB().Add(tmp);
			this._9yB(bucket);
			this._MHB();
		}

		public bool TryOpen(string bucket) {
			ItemInfo tmp = new ItemInfo();
			try {
				// Only EngineException turns into false; any other exception still reaches the
				// caller.
				this._qw("", bucket, "", tmp);
				return true;
			} catch (EngineException) {
			}
			return false;
		}

		public void ReadAllEntries(string bucket) {
			this._9yB(bucket);
			do {
				this._MJ();
			} while (this._44A(this._LEb()) > 0);
		}

		public void MakeDirectory(string bucket, string value) {
			this._9yB(bucket);
			this._ZVc(value);
		}

		public void RemoveDirectory(string bucket) {
			this.DeleteItem(bucket);
		}

		public void UpdateEntry(string bucket, string value) {
			ItemInfo tmp = new ItemInfo();
			this._qw("", bucket, "", tmp);
			tmp._TM(value);
			this._vsB().Clear(); this._vsB().Add(tmp);
			this._9yB(bucket);
			this._l1c();
		}

		public void BeginTransfer(string bucket, string value) {
			this._9yB(bucket);
			this.SetFireEvents(true);
			this._cp(value);
		}
	}
}
