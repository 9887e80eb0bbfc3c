	/*
	 * Adapts the generic transfer handler to upload parts: it builds new UploadPart, FragmentState
	 * and PartState objects on request, returns three lists held for its lifetime, and refuses
	 * five config property names. Fragment and part-list events reach the owner only if it
	 * implements ICloudComponent4.
	 */
	namespace App.Crypto {
		internal class TransferEventRelay : TransferHandlerBase<UploadPart, FragmentState, PartState> {
			private ICloudComponent4 component;
			/// <summary>
			/// Created once per instance, so each getter below returns the same list on every call.
			/// </summary>
			private SharedCore.ObjectList headers = new SharedCore.ObjectList();
			private SharedCore.ObjectList tags = new SharedCore.ObjectList();
			private SharedCore.ObjectList metadata = new SharedCore.ObjectList();
			
			
			public TransferEventRelay(object owner, object context) : base(owner, context, 9) {
				if (owner is ICloudComponent4) {
					component = (ICloudComponent4)owner;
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

			protected internal override SharedCore.ObjectList GetAccessOptions() {
				return headers;
			}

			protected internal override SharedCore.ObjectList GetTransferOptions() {
				return tags;
			}

			protected internal override SharedCore.ObjectList GetUploadOptions() {
				return metadata;
			}

			protected internal override string GetPropertyValue(ArgumentReader reader) {
				// These names fail with error 202, and any other name goes to the base lookup.
				if (reader.IsName("EnableTransferAcceleration") || reader.IsName("UseTransferAcceleration") || reader.IsName("ProductToken") || reader.IsName("UserToken") || reader.IsName("UseServerSideEncryption")) {
					throw new EngineException(202, "Unknown config property name \"" + reader.GetName() + "\".");
				}
				
				return base.GetPropertyValue(reader);
			}

			/// <summary>
			/// The interrupt array is passed by reference, so a flag the owner sets in it is
			/// visible to the caller.
			/// </summary>
			public override void OnFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt) {
				if (component != null) {
					component.FireFragmentComplete(fragmentNumber, fragmentCount, interrupt);
				}
			}

			public override void OnPartList(int partNumber, string field1, string field2, long size, string field3, string field4, string field5) {
				if (component != null) {
					component.FirePartList(partNumber, field1, field2, size, field3, field4, field5);
				}
			}
		}
	}
