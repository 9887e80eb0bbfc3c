namespace App.Crypto {
	/// <summary>A record that names the properties a designer shows and says whether to write it out.</summary>
	internal interface IDescribableProps {
		string[] GetDescriptiveProps();
		bool GetShouldSerialize();
	}
}
