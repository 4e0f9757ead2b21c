using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using UnityEngine;

// This class handles the server-side network communication for the
// Unify Device Analyzer with the help of System.Net.Sockets.

 public class DeviceAnalysisServer : MonoBehaviour
 {
 	// instanciar o evento
     public static event System.EventHandler<NetworkMessageEventArgs> NetworkMessage;

     /// <summary>
     /// Read by the server thread's loop and set by StartServer and StopServer, so a second
     /// StartServer call does not open a second listener while one is running.
     /// </summary>
     private static bool threadActive;
     private static TcpListener listener;

 	// start server
     public static void StartServer (IPEndPoint localEP)
     {
 		// somente inicia servidor caso a thread não esteja em atividade no momento
         if (!threadActive)
         {
 			// define como true
             threadActive = true;

         	// The listener runs on its own thread because AcceptSocket blocks until a client
         	// connects.
         	new Thread (()=> ServerThread(localEP)).Start ();
         }
     }

 	// stop server
     public static void StopServer ()
     {
 		// define como false
         threadActive = false;
         // Stopping the listener makes a blocked AcceptSocket throw, which ends the loop through
         // the outer catch.
         listener.Stop ();
     }

 	// server thread
     static void ServerThread (IPEndPoint localEP)
     {
         try
         {
         	// criar tcp listener
            listener = new TcpListener(localEP);
            listener.Start ();
            UnifyDebugger.Log("TcpListener started @"+localEP.Address.ToString());
 			// Thread permanece ativa enquanto o servidor estiver ativo
             while (threadActive)
             {
 				// aceita conexão do cliente
                 using (Socket InComingSocket =  listener.AcceptSocket ())
                 {
                     // A failure with one client is logged here so the server keeps accepting
                     // later clients.
                     try
                     {
 					// Cria uma network stream para ler os caracteres
                     using (Stream networkStream = new NetworkStream(InComingSocket))
                     {
 						// cria um stream para ler os caracteres
                         using (StreamReader reader = new StreamReader(networkStream))
                         {
 							// Read the incoming string message
 							// ler a mensagem que chegou
                             string message = reader.ReadLine();
                             UnifyDebugger.Log("Received message \"" + message + "\"");
 							// caso houver evento
 							// se o event e registrado
                             if (message != null && NetworkMessage != null)
                             {

 								// splita os parametros e invoca o event network message
 								// event será invocado e mensagem deverá ser lida
                                 string[] parameters = message.Split('|');
                                 // Expected format is "model|deviceUniqueID". Extra fields are
                                 // ignored, and a message with fewer than two fields is rejected.
                                 if (parameters.Length >= 2)
                                 {
                                     // Handlers run on this background thread, not on the thread
                                     // that called StartServer.
                                     NetworkMessage(null, new NetworkMessageEventArgs(parameters));
                                 }
                                 else
                                 {
                                     UnifyDebugger.LogError("Malformed message ignored");
                                 }
                             }
                         }
                     }
                     }
                     catch (System.Exception e)
                     {
                         UnifyDebugger.LogError("Client error: " + e.Message);
                     }
                 }
             }
         }
         catch (System.Exception e)
         {
             UnifyDebugger.LogError("Connection error: " + e.Message);
             // Clearing the flag lets StartServer start a new thread after a failure or a stop.
             threadActive = false;
         }
        UnifyDebugger.Log("Thread ending");
     }
 }

 /// <summary>
 /// Wraps one received entry as a SingleLock whose active flag is the string "False".
 /// </summary>
 public class NetworkMessageEventArgs : System.EventArgs {
    public SingleLock singleLock;

    public NetworkMessageEventArgs (string model, string deviceUniqueID) {
        this.singleLock = new SingleLock(bool.FalseString, model, deviceUniqueID);
    }
    
    public NetworkMessageEventArgs (string[] message) : this(message[0], message[1]) {
    }
}
