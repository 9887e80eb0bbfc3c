using System;

namespace App.Crypto {
	/// <summary>
	/// The Amazons3 component's engine: the S3-style engine for Amazon S3, passing part-list and
	/// fragment events to the owner when the owner is an IComponentSettings (as the sibling
	/// MultipartTransferConfiguration does for Ibmstorage).
	/// </summary>
	internal class ComponentCore2 : TransferHandlerBase<UploadPart, FragmentState, PartState> {
		private IComponentSettings component;
		private SharedCore.ObjectList buckets = new SharedCore.ObjectList();
		private SharedCore.ObjectList objects = new SharedCore.ObjectList();
		private SharedCore.ObjectList parts = new SharedCore.ObjectList();

		public ComponentCore2(object owner, object context) : base(owner, context, ProviderAmazonS3) {
			component = owner as IComponentSettings;
		}

		protected internal override UploadPart CreateSettings() { return new UploadPart(); }
		protected internal override FragmentState CreateEntry() { return new FragmentState(); }
		protected internal override PartState CreateItem() { return new PartState(); }
		protected internal override SharedCore.ObjectList GetAccessOptions() { return buckets; }
		protected internal override SharedCore.ObjectList GetTransferOptions() { return objects; }
		protected internal override SharedCore.ObjectList GetUploadOptions() { return parts; }

		public override void OnFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
			if (component != null) component.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
		}

		public override void OnPartList(int partNumber, string objectName, string lastModified, long size, string etag, string ownerId, string ownerName) {
			if (component != null) component.FirePartList(partNumber, objectName, lastModified, size, etag, ownerId, ownerName);
		}
	}
}
