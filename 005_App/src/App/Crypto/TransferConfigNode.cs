/*
 * Specializes TransferHandlerBase for UploadPart, FragmentState and PartState. It supplies a
 * factory for each of those types and hands the base class three option lists that it owns. It
 * rejects six config property names and passes every other name to the base class. It forwards
 * fragment-complete and part-list callbacks to the owner when the owner implements
 * IRuntimeComponent; otherwise those callbacks do nothing.
 */
namespace App.Crypto {
    using SharedCore;

    internal class TransferConfigNode: TransferHandlerBase<UploadPart, FragmentState, PartState> {

		// Fields
        private IRuntimeComponent component;
        private ObjectList sourceList = new ObjectList();
        private ObjectList headerList = new ObjectList();
        private ObjectList trailerList = new ObjectList();

        /// <summary>
        /// The base constructor receives a fixed third argument of 1. component stays null when
        /// owner is not an IRuntimeComponent, and both callbacks below check for that case.
        /// </summary>
        public TransferConfigNode(object owner, object context): base(owner, context, 1) {
            if (owner is IRuntimeComponent) {
                this.component = (IRuntimeComponent)owner;
            }
        }

        protected internal override UploadPart CreateSettings() {
            return new UploadPart();
        }

        protected internal override FragmentState CreateEntry() {
            return new FragmentState();
        }

        protected internal override PartState CreateItem() {
            return new PartState();
        }

        /// <summary>
        /// The three lists are created with the node and never reassigned here, so each call
        /// returns the same instance for access, transfer and upload options.
        /// </summary>
        protected internal override ObjectList GetAccessOptions() {
            return this.sourceList;
        }

        protected internal override ObjectList GetTransferOptions() {
            return this.headerList;
        }

        protected internal override ObjectList GetUploadOptions() {
            return this.trailerList;
        }

        protected internal override string GetPropertyValue(ArgumentReader request) {
            // These six names throw EngineException 202 as unknown instead of reaching the base
            // lookup.
            if (request.NameIs("EnableTransferAcceleration") || request.NameIs("UseTransferAcceleration") || request.NameIs("StorageClass") || request.NameIs("ProductToken") || request.NameIs("UserToken") || request.NameIs("UseServerSideEncryption")) {
                throw new EngineException(202, "Unknown config property name \"" + request.GetName() + "\".");
            }
            return base.GetPropertyValue(request);
        }

        public override void OnFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
            if (this.component != null) {
                // interrupt is passed on as the same array, so an element the component sets is
                // visible to the caller after this returns.
                this.component.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
            }
        }

        public override void OnPartList(int partNumber, string eTag, string lastModified, long size, string checksum, string storageClass, string uploadId) {
            if (this.component != null) {
                this.component.FirePartList(partNumber, eTag, lastModified, size, checksum, storageClass, uploadId);
            }
        }
    }
}
