/*
 * Identifies a remoting target by four 64-bit ids (process, broker, translator, object) and
 * converts it to and from a compact text form. All ones (DEFAULT) and zero (UNUSED) are distinct
 * markers: all four fields at DEFAULT make the default URI, while all zero is Empty, which Parse
 * hands back on failure. ToString writes each id as uppercase hex or a keyword, and Parse reads
 * that form back, so the two must change together. Equality compares all four fields, and the hash
 * is built from the same fields, so equal URIs hash alike.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Torrovio.Remoting
{
  /// <summary>
  /// Holds the URI of an object in the inter process communication (IPC) system. The URI uniquely identifies a process
  /// by the process ID of the AUT process. With each active object in this process an individual references to
  /// this object is created, which is called translator. Configuration settings (each COM object has its individual
  /// configuration) are bound to translators. Through the translator IDs the translator's settings are resolved. Again
  /// through the process ID the process can be identified, in which the configuration was set initially. Ostensively, all
  /// AUT processes can be isolated from each other. Finally, each AUT process contains objects (the actual translators) identified by the processes ID
  /// and the translators ID.
  /// </summary>
  /// <remarks>
  /// Parameters that are not specified are internally treated as being set to the constant DEFAULT.
  /// </remarks>
	[Serializable]    
    [ComVisible(true)]
    [Guid("184AEA81-C6FF-4124-9F89-44A1C3EC07F0")]
    public struct IpcUri
    {
        /// <summary>
        /// DEFAULT is all ones and UNUSED is zero; a parameterless new IpcUri() therefore starts
        /// with every field UNUSED, not DEFAULT.
        /// </summary>
        public const ulong DEFAULT = ulong.MaxValue;
        public const ulong UNUSED = 0;

        public ulong ProcessId;
        public ulong BrokerId;
        public ulong TranslatorId;
        public ulong ObjectId;

        /// <summary>
        /// Attributes which are set to DEFAULT are explicitly different from attributes which are set to zero.
        /// </summary>
        /// <remarks>This is replaced from http://msdn.microsoft.com/en-us/library/system.object.memberwiseclone.aspx.
        /// </remarks>
        /// <param name="copy"></param>
        public IpcUri(IpcUri copy) {
            // Field-by-field copy of all four ids; for this struct it gives the same value as a
            // plain assignment.
            ProcessId = copy.ProcessId;
            BrokerId = copy.BrokerId;
            TranslatorId = copy.TranslatorId;
            ObjectId = copy.ObjectId;
        }

        public IpcUri(ulong processId, ulong brokerId, ulong translatorId, ulong objectId){
            this.ProcessId = processId;
            this.BrokerId = brokerId;
            this.TranslatorId = translatorId;
            this.ObjectId = objectId;
        }

        /// <summary>
        /// Constructor. This is useful when dealing with the ApplicationBroker.
        /// With this constructor, the BrokerId is explicitly set to DEFAULT.
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="translatorId"></param>
        /// <param name="objectId"></param>
        public IpcUri(ulong processId, ulong translatorId, ulong objectId) {
            this.ProcessId = processId;
            this.BrokerId = DEFAULT;
            this.TranslatorId = translatorId;
            this.ObjectId = objectId;
        }

        public override string ToString() {
            // Fields are written in the order object, translator, broker, process; e.g. ObjectId
            // 255, TranslatorId 16, BrokerId DEFAULT, ProcessId 4660 gives
            // O=FF|T=10|B=DEFAULT|P=1234.
            string format = @"O={0}|T={1}|B={2}|P={3}";
            string objectId = this.ObjectId == DEFAULT ? "DEFAULT" : this.ObjectId.ToString("X");
            string translatorId = this.TranslatorId == DEFAULT ? "DEFAULT" : this.TranslatorId.ToString("X");
            string brokerId = this.BrokerId == DEFAULT ? "DEFAULT" : this.BrokerId.ToString("X");
            // A DEFAULT process id is written as Current rather than DEFAULT; TryParseId accepts
            // both words, so the text still parses back.
            string processId = this.ProcessId == DEFAULT ? "Current" : this.ProcessId.ToString("X");
          return string.Format(format, objectId, translatorId, brokerId, processId);
        }

        public override int GetHashCode() {
            // Sums the four ids, letting the ulong sum wrap in an unchecked context, and keeps
            // only the low 32 bits; fields equal under Equals always give the same hash.
            return (int)(this.ProcessId + this.BrokerId + this.TranslatorId + this.ObjectId);
        }

        public static IpcUri GetUriForBroker(nint virtualWindowHandle) {
			// Only the object id carries information, here the window handle; the other three
			// fields are DEFAULT, so IsBrokerUri is true for the result.
			return new IpcUri(DEFAULT, DEFAULT, DEFAULT, (ulong)virtualWindowHandle);
		}

        private static bool TryParseId(string text, out ulong value){
            // Surrounding whitespace is ignored, and either keyword maps to DEFAULT for any field,
            // not only the one ToString writes it for.
            string trimmed = text.Trim();
            if (trimmed == "DEFAULT" || trimmed == "Current"){
                value = DEFAULT;
                return true;
            }
            // HexNumber accepts bare hex digits only, so a 0x prefix, a sign or more than 16
            // digits makes parsing fail.
            return ulong.TryParse(trimmed, System.Globalization.NumberStyles.HexNumber, null, out value);
        }

        public static bool Parse(string uriString, out IpcUri uri){
            //Empty IpcUri means no ipc packet
            uri = IpcUri.Empty;
            if (string.IsNullOrEmpty(uriString)){
                return false;
            }

            string[] arr = uriString.Split('|');
            // Exactly four pipe-separated parts are required, but their order is free and keys are
            // not checked for repeats: O=1|O=2|T=3|B=4 succeeds with ObjectId 2 and ProcessId left
            // 0.
            if (arr.Length != 4){
                return false;
            }

            IpcUri outUri = new IpcUri();
            foreach (var item in arr){
                var idItem = item.Trim();
                string[] pairs = idItem.Split('=');
                if (pairs.Length != 2){
                    return false;
                }
                // Keys are matched case-insensitively after trimming; any key other than o, t, b
                // or p rejects the whole string.
                switch (pairs[0].Trim().ToLower()){
                    case "o":
                        if (!TryParseId(pairs[1], out outUri.ObjectId)){
                            return false;
                        }
                        break;
                    case "t":
                        if (!TryParseId(pairs[1], out outUri.TranslatorId)){
                            return false;
                        }
                        break;
                    case "b":
                        if (!TryParseId(pairs[1], out outUri.BrokerId)){
                            return false;
                        }
                        break;
                    case "p":
                        if (!TryParseId(pairs[1], out outUri.ProcessId)){
                            return false;
                        }
                        break;
                    default:
                        return false;
                }
            }

            // The result is copied out only after all four parts parsed, so a failure partway
            // never exposes a half-filled URI.
            uri = outUri;
            return true;
        }

        public override bool Equals(object obj) {
            // Any other type, including null, compares unequal; all four fields must match
            // exactly.
            if(obj is IpcUri) {
              var other = (IpcUri)obj;
              return this.ProcessId == other.ProcessId &&
                     this.BrokerId == other.BrokerId &&
                     this.TranslatorId == other.TranslatorId &&
                     this.ObjectId == other.ObjectId;
            }
            return false;
        }

        /// <summary>
        /// The computed flags are excluded from JSON, so serialization carries only the four id
        /// fields.
        /// </summary>
        [JsonIgnore]
        public bool IsBrokerUri {
            get {
                // Only broker and translator are checked, so any process id and object id still
                // count as a broker URI.
                return (this.BrokerId == IpcUri.DEFAULT && this.TranslatorId == IpcUri.DEFAULT);
            }
        }

        [JsonIgnore]
        public bool IsDefault {
            get {
                return (this.ProcessId == IpcUri.DEFAULT &&
                    this.BrokerId == IpcUri.DEFAULT &&
                    this.TranslatorId == IpcUri.DEFAULT &&
                    this.ObjectId == IpcUri.DEFAULT);
            }
        }

        [JsonIgnore]
        public bool IsEmpty {
            get {
                return (this.ProcessId == IpcUri.UNUSED &&
                    this.BrokerId == IpcUri.UNUSED &&
                    this.TranslatorId == IpcUri.UNUSED &&
                    this.ObjectId == IpcUri.UNUSED);
            }
        }

        [JsonIgnore]
        public static IpcUri Empty {
            get {
                // All fields UNUSED, which is what IsEmpty tests for and what Parse returns on
                // failure.
                return new IpcUri(IpcUri.UNUSED, IpcUri.UNUSED,IpcUri.UNUSED, IpcUri.UNUSED);
            }
        }
    }
}
