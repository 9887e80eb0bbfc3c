/*
 * Holds the settings for one client connection: nine strings, each kept in its own TextBuffer,
 * plus one integer mechanism code, with a getter and setter for each. Reset clears the nine
 * buffers and sets the code back to 0. Clone returns a copy whose buffers are separate from the
 * original's, so later changes to one object do not show up in the other.
 */
namespace App.Crypto {
    using System;
    using SharedCore;

    internal class ClientConfig: ICloneable {

		// Fields
        private TextBuffer endpoint = new TextBuffer();
        private TextBuffer region = new TextBuffer();
        private TextBuffer bucket = new TextBuffer();
        private TextBuffer objectKey = new TextBuffer();
        /// <summary>
        /// Starts at 0, which is inside the range SetAuthMechanism accepts, so a new config holds
        /// an accepted code. Reset sets it back to 0 for the same reason.
        /// </summary>
        private int authMechanism = (int) 0;
        private TextBuffer proxyHost = new TextBuffer();
        private TextBuffer proxyUser = new TextBuffer();
        private TextBuffer proxyPassword = new TextBuffer();
        private TextBuffer userAgent = new TextBuffer();
        private TextBuffer sessionToken = new TextBuffer();

        /// <summary>
        /// Clears the existing buffer instances rather than replacing them. The mechanism code goes
        /// back to the same 0 the field initializer gives.
        /// </summary>
        public void Reset() {
            this.endpoint.Clear();
            this.region.Clear();
            this.bucket.Clear();
            this.objectKey.Clear();
            this.authMechanism = 0;
            this.proxyHost.Clear();
            this.proxyUser.Clear();
            this.proxyPassword.Clear();
            this.userAgent.Clear();
            this.sessionToken.Clear();
        }

        public string GetEndpoint() {
            return this.endpoint.GetValue();
        }

        public void SetEndpoint(string value) {
            this.endpoint.SetValue(value);
        }

        public string GetRegion() {
            return this.region.GetValue();
        }

        public void SetRegion(string value) {
            this.region.SetValue(value);
        }

        public string GetBucket() {
            return this.bucket.GetValue();
        }

        public void SetBucket(string value) {
            this.bucket.SetValue(value);
        }

        public string GetObjectKey() {
            return this.objectKey.GetValue();
        }

        public void SetObjectKey(string value) {
            this.objectKey.SetValue(value);
        }

        public int GetAuthMechanism() {
            return this.authMechanism;
        }

        public void SetAuthMechanism(int value) {
            // Accepts only 0 through 5 inclusive. For example, 6 or -1 throws EngineException with
            // code 202. Because the check comes before the assignment, the field keeps its
            // previous value when the value is rejected.
            if (value < 0 || value > 5) {
                throw new EngineException(202, "Invalid AuthMechanism, must be 0, 1, 2, 3, 4, or 5.");
            }
            this.authMechanism = value;
        }

        public string GetProxyHost() {
            return this.proxyHost.GetValue();
        }

        public void SetProxyHost(string value) {
            this.proxyHost.SetValue(value);
        }

        public string GetProxyUser() {
            return this.proxyUser.GetValue();
        }

        public void SetProxyUser(string value) {
            this.proxyUser.SetValue(value);
        }

        public string GetProxyPassword() {
            return this.proxyPassword.GetValue();
        }

        public void SetProxyPassword(string value) {
            this.proxyPassword.SetValue(value);
        }

        public string GetUserAgent() {
            return this.userAgent.GetValue();
        }

        public void SetUserAgent(string value) {
            this.userAgent.SetValue(value);
        }

        public string GetSessionToken() {
            return this.sessionToken.GetValue();
        }

        public void SetSessionToken(string value) {
            this.sessionToken.SetValue(value);
        }

        /// <summary>
        /// The clone gets its own TextBuffer instances holding copies of the original's values,
        /// so a later SetBucket on either one is not seen by the other.
        /// </summary>
        public object Clone() {
            // MemberwiseClone copies authMechanism by value but leaves every buffer field pointing
            // at the original's buffers. Each of the nine is therefore replaced below, and any one
            // skipped would be shared by both objects.
            ClientConfig copy = (ClientConfig) this.MemberwiseClone();
            copy.endpoint = CopyBuffer(this.endpoint);
            copy.region = CopyBuffer(this.region);
            copy.bucket = CopyBuffer(this.bucket);
            copy.objectKey = CopyBuffer(this.objectKey);
            copy.proxyHost = CopyBuffer(this.proxyHost);
            copy.proxyUser = CopyBuffer(this.proxyUser);
            copy.proxyPassword = CopyBuffer(this.proxyPassword);
            copy.userAgent = CopyBuffer(this.userAgent);
            copy.sessionToken = CopyBuffer(this.sessionToken);
            return copy;
        }

        /// <summary>
        /// Builds a new buffer and copies the text through GetValue and SetValue rather than
        /// returning source. This is what keeps a clone's buffers apart from the original's.
        /// </summary>
        private static TextBuffer CopyBuffer(TextBuffer source) {
            TextBuffer copy = new TextBuffer();
            copy.SetValue(source.GetValue());
            return copy;
        }
    }
}
