/*
 * Maps a store receipt read with JsonUtility, whose private Payload field holds a nested JSON
 * string that the payload property parses into AmazonPayload.
 */
using System;
using UnityEngine;

[Serializable]
public class AmazonPayload {
    public string receiptId;
    public string userId;
    public bool isSandbox;
}
[Serializable]
public class  AmazonReceipt {
    public string Store;
    public string TransactionID;
    [SerializeField]
    private string Payload;
    /// <summary>
    /// Payload is parsed again on each read, so every access returns a new AmazonPayload object.
    /// </summary>
    public AmazonPayload payload {
        get {
            AmazonPayload dd =JsonUtility.FromJson<AmazonPayload>(Payload) ;
            return dd;
        }
    }
}
