using System;
using System.Collections.Generic;

using System.Linq;

using System.Text;
using System.Threading;
using JSD60Lib.Model;


namespace JSD60Lib {
    /// <summary>
    /// Wraps one text command to the unit and its parsed reply. SendCommand records the outcome,
    /// and WaitForResponse hands it to a caller.
    /// </summary>
    public class JSDCommand {

        private const int _noResponseWait = 300;

        private const int _retryWait = 3000;

        private readonly Connection _connection;

        private string _command;

        private bool _shouldRetryRead;

        private bool _noResponseExpected;

        private bool _success;

        private TimeSpan _span;  //time it took to receive response from JSD

        public event ResponseReceivedHandler ResponseReceived;

        private List<string> _params = new List<String>();
        private List<string> _result = new List<String>();

        /// <summary>
        /// AutoResetEvent releases a single waiter per Set and then resets. Each SendCommand
        /// outcome can therefore be awaited by one WaitForResponse call only.
        /// </summary>
        private AutoResetEvent _ev = new AutoResetEvent(false);   //Used to chain commands on IOCP

        /// <summary>
        /// Creates a new command
        /// </summary>
        /// <param name="connection">Points to the auditorium of connection.</param>
        /// <param name="command">The command string to send.
        /// Parameters should be tab separated.</param>
        public JSDCommand(Connection connection, string command) {
            _connection = connection;

            // The first tab field is the command name and the rest are parameters. Empty fields
            // are dropped, so "jsd60.sys.dcs\tABC" gives one parameter "ABC", while
            // "jsd60.sys.dcs\t" gives none and is sent as a read.
            List<string> split = new List<String>(command.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

            var iter = split.GetEnumerator();
            iter.MoveNext();
            _command = iter.Current;
            while (iter.MoveNext()) {
                _params.Add(iter.Current);
            }
        }

        /// <summary>
        /// Rebuilds the wire form as the name, each parameter after a tab, then a CR, e.g.
        /// "jsd60.sys.dcs\tABC\r".
        /// </summary>
        public string ToCommandString() {
            string sCommandString = _command;
            foreach (string p in _params) {
                sCommandString += "\t" + p;
            }
            sCommandString += "\r";
            return sCommandString;
        }

        private string TimeStamp() {
            // Minutes, seconds and milliseconds plus a tab, e.g. "07:42.315\t".
            return DateTime.Now.ToString("mm:ss.fff") + "\t";
        }

        /// <summary>
        /// Validates  the reponse and parses results
        /// </summary>
        public void GetResponseParams(string response) {

            try {
                // Only the first CR-terminated line is parsed; later lines are ignored.
                String[] split = response.Split("\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                // A reply made only of CRs yields exactly one empty result.
                if (split.Length == 0) {
                    _result.Add("");  //either SET command was successful, or it was a READ command that returned blank
                    return;
                }

                String first = split[0];
                if (first.Contains("Bad command")) {
                    string error = string.Format(JSDDataSource.Instance.resourceManager.GetString("CommandNotRecognized"), _command);
                    throw new JSDResponseException(error);
                }

                List<string> parms = new List<string>(first.Split("\t".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));

                var iter = parms.GetEnumerator();

                // The reply starts with an echo of the sent parameters, which must match in order.
                // If the reply has fewer fields, Current becomes null and the mismatch is thrown.
                // With parameter "5" and reply "5\t0\r", Result becomes ["0"].
                if (_params.Count > 0) {
                    int i = 0;
                    foreach (string s in _params) {
                        iter.MoveNext();
                        if (s != iter.Current) {
                            string m = string.Format(JSDDataSource.Instance.resourceManager.GetString("VerifyParameterMismatch"), _command, i, s, i, iter.Current);
                            throw new JSDResponseException(m);
                        }
                        ++i;
                    }
                }

                while (iter.MoveNext()) {
                    _result.Add(iter.Current);
                }

            }
            catch (JSDResponseException) {
                // Rethrown unchanged so its specific message is kept. Any other failure here
                // becomes MalformedDeviceResponse.
                throw;
            }
            catch {
                string message = string.Format(JSDDataSource.Instance.resourceManager.GetString("MalformedDeviceResponse"), _command);
                throw new JSDResponseException(message);
            }

        }  //GetResponseParams

        /// <summary>
        /// Sends a command and records the response, or throws an exception
        /// NOTE: Should only be called by JSDCommandQueueIOCP.cs.
        /// </summary>
        internal void SendCommand() {

            int attempts = 0;       //always try at least once

            string response = null;   //the response to get from JSD60

            // The start time also covers the 300 ms and 3 s waits, so Time includes them.
            DateTime startTime = new DateTime(DateTime.Now.Ticks);

            while (true) {
                try {

                    // Returns without sending and without raising ResponseReceived. _success is
                    // still false, so the waiter released by _ev sees the failure.
                    if (!_connection.Connected) {
                        _ev.Set();
                        return;
                    }

                    //some JSD60 commands are queued up and responses fetched later
                    if (attempts == 0) {
                        //send command just once
                        _connection.Send(ToCommandString());
                    }

                    // The synthetic "0\r" reply is never parsed, so Result stays empty for such
                    // commands. The flag is cleared after one use.
                    if (NoResponseExpected) {
                        //I'm waiting for response that does not come
                        //send response indicating that the set was successful.
                        //We do not want to wait for responses that do not come for maybe two seconds
                        System.Threading.Thread.Sleep(_noResponseWait);
                        NoResponseExpected = false;
                        response = "0\r";
                        _connection.watchdog();
                        break;
                    }


                    // A retry reaches this read again without resending, because the send happens
                    // only when attempts is 0.
                    _connection.Read(ref response);

                    GetResponseParams(response);

                    _connection.watchdog();

                    break;

                    //end retry layer
                }
                catch (JSDResponseException ex) {

                    // Protocol errors are never retried. _span and _success are set before _ev, so
                    // the waiter sees false.
                    _span = DateTime.Now - startTime;
                    _success = false;
                    _ev.Set();  //tell the IOCP that this won't succeed

                    throw ex;

                    //end exception handler

                } catch (Exception ex) {

                    // Allows at most one retry, 3 s later. A second failure, or any failure
                    // without ShouldRetryRead, reports commfail and throws.
                    if (attempts < 1 && ShouldRetryRead) {
                        //Some commands are queued up, and commands queued later cause exception in read of earlier commands
                        System.Threading.Thread.Sleep(_retryWait);
                        ++attempts;
                    } else {
                        _connection.commfail();

                        _span = DateTime.Now - startTime;
                        _success = false;
                        _ev.Set();

                        throw ex;

                    }

                    //end exception handler
                }


            } //while true



            // Results are recorded before _ev is set, so WaitForResponse returns true. Handlers
            // run afterwards and may run after the waiter has resumed.
            _span = DateTime.Now - startTime;
            _success = true;
            _ev.Set();

            ResponseReceivedHandler handler;

            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // a null delegate.
            handler = ResponseReceived;

            if (handler != null) {
                handler(this, new EventArgs());
            }

        }  //SendCommand


        /// <summary>
        /// A blocking wait until command is sent, then return status
        /// </summary>
        /// <returns>true if command succeeded</returns>
        public bool WaitForResponse() {

            // Blocks with no timeout until SendCommand signals _ev.
            if (!_ev.WaitOne()) {
                return false;
            }
            return _success;
        }

        /// <summary>
        /// return time it took from command was sent ot received
        /// </summary>
        public TimeSpan Time {
            get {
                return _span;
            }
        }

        public delegate void ResponseReceivedHandler(object sender, EventArgs e);

        /******Accessor Functions *******/

        public string Command {
            get {
                return _command;
            }
        }

        public List<string> Result {
            get {
                return _result;
            }
        }

        public bool ShouldRetryRead {
            get {
                return _shouldRetryRead;
            }
            set {
                _shouldRetryRead = value;
            }
        }

        public bool NoResponseExpected {
            get {
                return _noResponseExpected;
            }
            set {
                _noResponseExpected = value;
            }
        }

    }
}
