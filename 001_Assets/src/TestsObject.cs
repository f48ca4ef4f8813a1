/*
 * Serializable wrapper holding a list of test data items.
 */
using System;
using System.Collections.Generic;

 [Serializable]
 public class TestsObject : MongoDbData
 {
     public List<TestData> items;
 }
