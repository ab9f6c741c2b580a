/*
 * Runs a command-line tool with three actions on a bus description file: print a SHA-512 hash of
 * it, check its format and version and write that information to an .m file, or import one cluster
 * and write it as an .m file. Main wraps CallAdapter, which validates the arguments, dispatches on
 * the action and returns one of the ExceptionalExitCodes values as the process exit code. During
 * the check action, importer errors and warnings arrive through busDataImporter_ImportMessage.
 * GetFormattedMessageText turns them into text, and they are stored in errorList, which goes to
 * the version-information writer. A static destinationFolder, set by the constructor, supplies the
 * default output path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

using System.Text;

using System.Text.RegularExpressions;
using dSPACE.Common.BusData.Importer;
using dSPACE.Common.BusData.Importer.Interfaces;
using dSPACE.Common.BusData.Model.Interfaces;
using dSPACE.Common.MessageResourceHandler;

namespace SynoBex
{
    /// <summary>
    /// Exit codes of the program; the value is the process exit code.
    /// </summary>
    enum ExceptionalExitCodes
    {
        /// <summary>
        /// Success is zero and every failure code is larger, which lets the check path use Math.Max
        /// to keep an earlier failure.
        /// </summary>
        Success = 0,
        SomethingWentWrong = 1,
        /// <summary>
        /// Returned by the check action when no ECU connector on the examined channels has a
        /// communication controller.
        /// </summary>
        SomeEcuAssignmentsAreMissing = 2,
        /// <summary>
        /// Serves as the starting result and covers bad arguments, unsupported formats, a missing
        /// source file and unexpected exceptions.
        /// </summary>
        ArtificialException = 3
    }

    class Program
    {
        static int Main(string[] args)
        {
            int returnValue = (int)ExceptionalExitCodes.ArtificialException;
            try
            {
                returnValue = new Program().CallAdapter(args);
            }
            catch (Exception exception)
            {
                // Any exception escaping CallAdapter ends here, including one thrown while
                // retrying an import after a schema error. Its message and stack trace go to the
                // console and the exit code becomes 3.
                Console.WriteLine(exception.Message);

                Console.WriteLine(exception.StackTrace);

                returnValue = (int)ExceptionalExitCodes.ArtificialException;
            }

            return returnValue;
        }

        /// <summary>
        /// Filled by both the check and get actions from the adapter. Only the check path tests it,
        /// for null, to decide whether format, version and support info can be read.
        /// </summary>
        IBusDataFileInformation busDataFileInformation = null;

        /// <summary>
        /// Expects an action, a source file, an optional target file and an optional cluster index.
        /// It reports the failures it recognises through the returned code instead of throwing.
        /// </summary>
        public int CallAdapter(string[] args)
        {
            int returnValue = (int) ExceptionalExitCodes.ArtificialException;
            int numArgs = args.Length;
            // Accepts 3 or 4 arguments, or exactly 2 when the action is -hash or -h. For example
            // "-h a.xml" passes, while "-c a.xml" prints usage and returns 3, and five arguments
            // always fail.
            if (((numArgs >= 3) || ((numArgs == 2) && (args[0].Equals("-hash") || args[0].Equals("-h")))) && (numArgs <= 4))
            {
                EBusFileFormat busFileFormat = EBusFileFormat.Undefined;
                string busFileVersion = string.Empty;
                EFileSupportInfo fileSupportInfo = EFileSupportInfo.Undefined;
                string action = args[0];
                string sourceFile = args[1];
                string destinationFile = (numArgs > 2) ? args[2] : string.Empty; // the hash needs no target file
                int clusterIndex = 1;
                // clusterIndex defaults to 1. A non-integer fourth argument leaves it at 1 because
                // the conversion error is swallowed, and values below 1 are raised to 1, so "0"
                // and "-5" both select cluster 1.
                if ((args.Length > 3) && (args[3] != string.Empty))
                {
                    try
                    {
                        clusterIndex = Convert.ToInt32(args[3]);
                        clusterIndex = Math.Max(clusterIndex, 1);
                    }
                    catch
                    {

                    }
                }

                // Action names are compared case-sensitively, so "-C" counts as an unknown action
                // and prints usage.
                if (action.Equals("-check") || action.Equals("-c") ||
                    action.Equals("-get") || action.Equals("-g") ||
                    action.Equals("-hash") || action.Equals("-h"))
                {
                    if (string.IsNullOrEmpty(sourceFile) == false)
                    {
                        FileInfo fi = new FileInfo(sourceFile);
                        // A source path that does not exist returns 3 without the usage text,
                        // whereas an empty source path prints it.
                        if (fi.Exists == true)
                        {
                            if (string.IsNullOrEmpty(action) == false)
                            {
                                // first check if we must create a hash of file
                                if (action.Equals("-hash") || action.Equals("-h"))
                                {
                                    // create hash of source file
                                    Console.WriteLine(GetHashFromFile(sourceFile));
                                    // The hash goes to standard output, and no target file is read
                                    // or written for this action.
                                    returnValue = (int)ExceptionalExitCodes.Success;
                                }
                                else if (action.Equals("-check") || action.Equals("-c"))
                                {
                                    // we need an xml adapter instance
                                    try
                                    {
                                        // try to create a data model file info instance
                                        if (string.IsNullOrEmpty(destinationFile))
                                        {
                                            // An empty third argument selects the default file in
                                            // the working directory captured by the constructor.
                                            destinationFile = destinationFolder + defaultDestinationFileName;
                                        }

                                        // Only targets ending in ".m" (case-sensitive) are
                                        // accepted; any other target prints usage and returns 3.
                                        if (destinationFile.EndsWith(".m"))
                                        {
                                            BusDataAdapter busDataAdapter = new BusDataAdapter(sourceFile);
                                            busDataFileInformation = busDataAdapter.GetBusDataFileInformation();
                                            // When no file information is detected,
                                            // fileSupportInfo stays Undefined, which later forces
                                            // code 1 regardless of the import result.
                                            if (busDataFileInformation != null) // this means a FIBEX or CDD file already detected
                                            {

                                                busFileFormat = busDataAdapter.GetBusFileFormat();
                                                busFileVersion = busDataAdapter.GetBusFileVersion();
                                                fileSupportInfo = busDataAdapter.GetFileSupportInfo();
                                            }

                                            // A second import into an empty CAN model supplies the
                                            // cluster list written to the version file and raises
                                            // the messages that fill errorList. The controller
                                            // check uses a different model, built by the adapter.
                                            IModel model = BusDataImporterFactory.CreateEmptyDataModel();
                                            IBusDataImporter imp = BusDataImporterFactory.CreateBusDataImporter(model, EProtocol.CAN);
                                            IFeatureToggleConfiguration cfg = imp?.Configuration as IFeatureToggleConfiguration;
                                            // Both features are disabled before any import runs,
                                            // so they also stay off for the retry after a schema
                                            // error.
                                            cfg.SetFeatureState("J1939AutosarImport", false);
                                            cfg.SetFeatureState("EcuCounterPart", false);

                                            ICollection<ICluster> clusters = null;

                                            try
                                            {
                                                // The handler is attached before importing so that
                                                // messages from the first import and from any retry
                                                // both reach errorList.
                                                imp.ImportMessage += new MessageEventHandler(busDataImporter_ImportMessage);
                                                imp.ImportClustersAndRelatedChannels(sourceFile);
                                                clusters = model.GetClusters();
                                                // The controller check runs on the model built for
                                                // the chosen cluster index, not on model. Finding no
                                                // controller gives code 2.
                                                IModel initModel = busDataAdapter.InitializeImport(clusterIndex);
                                                returnValue = (CheckChannelControllersConfig(initModel) == true) ?
                                                    (int) ExceptionalExitCodes.Success : (int) ExceptionalExitCodes.SomeEcuAssignmentsAreMissing;
                                            }
                                            catch (ImportFailedException ife)
                                            {
                                                returnValue = (int)ExceptionalExitCodes.SomethingWentWrong;

                                                GetFormattedMessageText(ife.MessageData);

                                                // Only message id 303 can lead to a retry. Every
                                                // other import failure prints the exception message
                                                // and keeps code 1.
                                                if (ife.MessageData.MessageId == 303) // schema validation is activated
                                                // that means the importer tries to validate the input file against schema
                                                {
                                                    // on schema validation error, we can deactivate validation
                                                    string envVal = Environment.GetEnvironmentVariable("RTIMMSU_EVROLIA_DISABLE_SCHEMA_CHECK"); // this is the environment variable name we chose to deactivate schema check on import
                                                    // The retry happens only when the variable holds
                                                    // exactly "1". Validation is then switched off, the
                                                    // file is imported again and the result becomes 0.
                                                    if (string.IsNullOrEmpty(envVal) == false && envVal == "1")
                                                    {
                                                        imp.Configuration.IsValidationEnabled = false;
                                                        imp.ImportClustersAndRelatedChannels(sourceFile);
                                                        clusters = model.GetClusters();
                                                        returnValue = (int)ExceptionalExitCodes.Success;
                                                    }
                                                }
                                                else
                                                {
                                                    Console.WriteLine(ife.Message);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any other exception is printed and gives code 3,
                                                // but the version file below can still be written.
                                                Console.WriteLine(ex.Message);
                                                returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                            }

                                            // The version file is written whenever support info
                                            // was detected, even after a failed import. clusters
                                            // is still null if the import threw before GetClusters
                                            // ran.
                                            if (fileSupportInfo != EFileSupportInfo.Undefined)
                                            {
                                                FileInformationGenerator fiGen = new FileInformationGenerator();
                                                fiGen.WriteVersionInformationToFile(destinationFile, busFileFormat, busFileVersion, fileSupportInfo, clusters, errorList);
                                                // Because Success is 0 and other codes are positive,
                                                // Max keeps an earlier failure: a prior 2 stays 2
                                                // and a prior 0 stays 0.
                                                returnValue = Math.Max(returnValue, (int)ExceptionalExitCodes.Success); // we don't want to override previous error code!!!
                                            }
                                            else
                                            {
                                                // This assignment replaces any earlier code, so an
                                                // undefined support info turns a 2 or a 3 from above
                                                // into 1.
                                                returnValue = (int)ExceptionalExitCodes.SomethingWentWrong;
                                                WriteParameterMessageToConsole();
                                            }
                                        }
                                        else
                                        {
                                            returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                            WriteParameterMessageToConsole();
                                        }
                                    }
                                    catch (FileNotFoundException)
                                    {
                                        returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                    }
                                }
                                else if (action.Equals("-get") || action.Equals("-g"))
                                {
                                    try
                                    {
                                        // The argument check guarantees at least three arguments
                                        // for -get, so args[2] exists. An empty value falls back
                                        // to the default path.
                                        destinationFile = args[2];
                                        if (string.IsNullOrEmpty(destinationFile))
                                        {
                                            destinationFile = destinationFolder + defaultDestinationFileName;
                                        }
                                        if (destinationFile.EndsWith(".m"))
                                        {
                                            // The get action requires all four arguments; with
                                            // only three it prints usage and returns 3.
                                            if (numArgs > 3)
                                            {
                                                try
                                                {
                                                    BusDataAdapter busDataAdapter = new BusDataAdapter(sourceFile);
                                                    busDataFileInformation = busDataAdapter.GetBusDataFileInformation();
                                                    
                                                    busFileFormat = busDataAdapter.GetBusFileFormat();
                                                    // Only FIBEX and AUTOSAR formats are converted; any
                                                    // other detected format prints usage and returns 3.
                                                    if ((busFileFormat == EBusFileFormat.FIBEX)
                                                    || (busFileFormat == EBusFileFormat.AUTOSAR)) //got a fibex or AUTOSAR File, lets read it
                                                    {
                                                        IModel model = busDataAdapter.InitializeImport(clusterIndex);

                                                        // If InitializeImport returns null, returnValue
                                                        // keeps its starting 3 and nothing is written.
                                                        if (model != null)
                                                        {
                                                            if (model.GetClusters().Count > 0)
                                                            {
                                                                MMDataGenerator mmDataGenerator = new MMDataGenerator(model, sourceFile);
                                                                if (busDataAdapter.ChannelMetaInfo == null)
                                                                {
                                                                    // A missing channel meta info is replaced by an
                                                                    // empty one, so the generator receives exactly one
                                                                    // entry.
                                                                    busDataAdapter.ChannelMetaInfo = new ChannelMetaInfo(); // fallback since we actually only have one cluster here - Needs to be added to all clusters of *.m file for matrix assist to show them correct in Matlab!
                                                                }
                                                                mmDataGenerator.ChannelMetaInfoList.Add(busDataAdapter.ChannelMetaInfo);
                                                                mmDataGenerator.CreateMFile(new FileInfo(destinationFile));
                                                                returnValue = (int)ExceptionalExitCodes.Success;
                                                            }
                                                            else
                                                            {
                                                                // With no clusters the result is 1, and an .m file
                                                                // is still written only when channel meta info
                                                                // exists.
                                                                returnValue = (int)ExceptionalExitCodes.SomethingWentWrong;

                                                                MMDataGenerator mmDataGenerator = new MMDataGenerator(model, sourceFile);
                                                                if (busDataAdapter.ChannelMetaInfo != null)
                                                                {
                                                                    mmDataGenerator.ChannelMetaInfoList.Add(busDataAdapter.ChannelMetaInfo); // fallback since we actually only have one cluster here - Needs to be added to all clusters of *.m file for matrix assist to show them correct in Matlab!
                                                                    mmDataGenerator.CreateMFile(new FileInfo(destinationFile));
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                                        WriteParameterMessageToConsole();
                                                    }
                                                }
                                                catch (ArgumentNullException)
                                                {
                                                    // Argument exceptions raised while reading the
                                                    // source or writing the target print usage and
                                                    // return 3.
                                                    returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                                    WriteParameterMessageToConsole();
                                                }
                                                catch (ArgumentException)
                                                {
                                                    returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                                    WriteParameterMessageToConsole();
                                                }
                                            }
                                            else
                                            {
                                                returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                                WriteParameterMessageToConsole();
                                            }
                                        }
                                        else
                                        {
                                            returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                            WriteParameterMessageToConsole();
                                        }
                                    }
                                    catch (FileNotFoundException fnfex)
                                    {
                                        // File-not-found is caught before its base IOException
                                        // because C# requires the more specific handler first.
                                        // Both handlers print the full exception text and return
                                        // 3.
                                        Console.WriteLine(fnfex.ToString());
                                        returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                    }
                                    catch (IOException IOEx)
                                    {
                                        Console.WriteLine(IOEx.ToString());
                                        returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                    }
                                }
                                else
                                {
                                    returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                    WriteParameterMessageToConsole();
                                }
                            }
                            else
                            {
                                returnValue = (int)ExceptionalExitCodes.ArtificialException;
                                WriteParameterMessageToConsole();
                            }
                        }
                        else
                        {
                            returnValue = (int)ExceptionalExitCodes.ArtificialException; //we don't have f source file !!
                        }
                    }
                    else
                    {
                        returnValue = (int)ExceptionalExitCodes.ArtificialException;
                        WriteParameterMessageToConsole();
                    }
                }
                else
                {
                    returnValue = (int)ExceptionalExitCodes.ArtificialException;
                    WriteParameterMessageToConsole();
                }

            }
            else
            {
                returnValue = (int)ExceptionalExitCodes.ArtificialException;
                WriteParameterMessageToConsole();
            }
            return returnValue;
        }

        /// <summary>
        /// Streams the file through SHA-512 and returns the 64-byte digest as 128 lowercase hex
        /// characters, two per byte from the "x2" format; for example, byte 10 becomes "0a".
        /// </summary>
        string GetHashFromFile(string FileName)
        {
            string hashResult = string.Empty;
            using (SHA512 sha512 = SHA512.Create())
            {
                using (FileStream fileStream = File.OpenRead(FileName))
                {
                    byte[] result = sha512.ComputeHash(fileStream);
                    StringBuilder stringBuilder = new StringBuilder();

                    for (int i = 0; i < result.Length; i++)
                    {
                        stringBuilder.Append(result[i].ToString("x2"));
                    }
                    return stringBuilder.ToString();
                }
            }
        }


        /// <summary>
        /// Holds formatted error and warning messages for the lifetime of this Program instance.
        /// The check path passes them to the version-file writer.
        /// </summary>
        private List<ErrorObject> errorList = new List<ErrorObject>();

        /// <summary>
        /// Messages of other severities are ignored. Each error or warning is formatted, recorded
        /// with the matching ErrorSeverity and echoed to the console.
        /// </summary>
        private void busDataImporter_ImportMessage(object sender, MessageEventArguments messageEventArguments)
        {
            if ((messageEventArguments.MessageSeverity == EMessageSeverity.Error)
            || (messageEventArguments.MessageSeverity == EMessageSeverity.Warning))
            {
                ErrorObject errObj = new ErrorObject();
                errObj.Description = GetFormattedMessageText(messageEventArguments);
                switch (messageEventArguments.MessageSeverity)
                {
                    case EMessageSeverity.Warning: errObj.ErrorSeverity = ErrorSeverity.Warning; break;
                    case EMessageSeverity.Error: errObj.ErrorSeverity = ErrorSeverity.Error; break;
                }
                this.errorList.Add(errObj);
                Console.WriteLine(errObj.Description);
            }
        }

        /// <summary>
        /// Rebuilds the text resource container on every call from all .msgres files in the calling
        /// assembly's folder. It then looks up the message text by main module, submodule and id
        /// for en-US and fills in its placeholders.
        /// </summary>
        private string GetFormattedMessageText(MessageEventArguments messageEventArguments)
        {
            string returnValue = string.Empty;
            ITextResourceContainer textResourceContainer = TextResourceContainerFactory.Create();

            foreach (string messageResourceFileName in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "*.msgres", SearchOption.TopDirectoryOnly))
            {
                textResourceContainer.AddResource(new FileInfo(messageResourceFileName));
            }
            try
            {
                string formatText = textResourceContainer.GetMessageText(messageEventArguments.MainModuleNumber,
                            messageEventArguments.SubModuleNumber, messageEventArguments.MessageId,
                            new System.Globalization.CultureInfo("en-US"));
                // A placeholder is % followed by a number starting with 1-9, so %0 never matches
                // and parameterIndex is at least 1. Matching is greedy, so %10 is read as index
                // 10, not as %1 followed by 0.
                Regex numbersOnly = new Regex(@"%[1-9][0-9]*", RegexOptions.Compiled);
                returnValue = numbersOnly.Replace(formatText, delegate (Match match)
                {
                    string returnValue = null;
                    // %N maps to MessageParameters[N-1]. With parameters ["a", "b"], "%2 of %1"
                    // becomes "b of a", while %3 throws and the handler below substitutes a fixed
                    // text. A number too large for int throws OverflowException, which the general
                    // handler catches.
                    int parameterIndex = int.Parse(match.Value.Remove(0, 1));
                    if (parameterIndex > 0)
                    {
                        if ((messageEventArguments.MessageParameters != null) && (messageEventArguments.MessageParameters.Length >= parameterIndex))
                        {
                            returnValue = messageEventArguments.MessageParameters[parameterIndex - 1];
                        }
                        else
                        {
                            throw new ArgumentException();
                        }
                    }
                    return returnValue;
                });

                // rt# 46483: format message to write it in single quotes, that means: replace a single quote by a doubled single quote
                returnValue = returnValue.Replace("'", "''");
            }
            catch (ArgumentException)
            {
                returnValue = "There are not enough parameter items available for message text replacement.";
            }
            catch (Exception)
            {
            }

            // A successful text has each single quote doubled, so it's becomes it''s. A lookup
            // failure or any exception other than ArgumentException leaves the result empty
            // instead of propagating.
            return returnValue;
        }

        /// <summary>
        /// Returns true if any CAN cluster's first channel has at least one ECU connector with a
        /// communication controller. Other channels are not examined, and a model without CAN
        /// clusters gives false.
        /// </summary>
        private bool CheckChannelControllersConfig(IModel dataModel)
        {
            bool returnValue = false;
            foreach (ICANCluster canCluster in dataModel.GetCANClusters())
            {
                foreach (IECUConnector currEcuConn in canCluster.Channels.FirstOrDefault().EcuConnectors)
                {
                    if (currEcuConn.CommunicationController != null) // we need at least on communication controller
                    {
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }

        void WriteParameterMessageToConsole()
        {
            Console.WriteLine("Please supply the following parameters:");
            Console.WriteLine(" 1. Action: -check or -c to check the file type and version / -get or -g to get the resulting M struct / -hash or -h to create a hash of the input file.");
            Console.WriteLine(" 2. Source File: The AUTOSAR or FIBEX XML file you want to check");
            Console.WriteLine(" 3. Target File: The resulting M file (only for -check or -get options avaliable)");
            Console.WriteLine(" 4. Cluster Index: The Cluster index you want to import. Beginning from 1");
        }

        /// <summary>
        /// Starts with a backslash because it is appended directly to destinationFolder, which
        /// Environment.CurrentDirectory normally supplies without a trailing separator.
        /// </summary>
        const string defaultDestinationFileName = @"\InitializeVersionInformation.m";
        public Program()
        {
            // The field is static but assigned by each constructor call, so it holds the working
            // directory at the time the latest Program was created.
            destinationFolder = Environment.CurrentDirectory;
        }

        static string destinationFolder = string.Empty;
    }
}
