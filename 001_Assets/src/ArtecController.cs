/*
 * Builds an Arduino sketch by placing caller code into a fixed template, writes it to a file under
 * persistentDataPath, and starts the Arduino IDE executable with an upload argument for that file.
 * Awake must run before Run: it sets the file path, builds the upload argument and creates the
 * sketch folder.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;

public class ArtecController : MonoBehaviour
{
    public void Run(string setupCode, string loopCode = "", string methods = "")
    {
        // For example, Run("a();", "b();") produces the template, then a(); inside setup, then
        // loop containing b();, and finally methods at top level after loop closes.
        string code = CODE_0 + setupCode + CODE_1 + loopCode + CODE_2 + methods;

        Save(code);

        Transfer();
    }

    void Transfer()
    {
        Process p = new Process();
        p.StartInfo.FileName = ARDUINO_PATH;
        p.StartInfo.Arguments = uploadCommand;
        p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
        // Run returns as soon as the process starts; the result of the upload is never read.
        p.Start();
    }


    void Update()
    {

    }

    void Save(string code)
    {
        // Overwrites the same file on every Run, so only the latest sketch is uploaded.
        File.WriteAllText(_externalPath, code);
    }

    /// <summary>
    /// The template stops inside setup(), after the ports are set up and the servo calibration is
    /// applied, so setupCode runs after all of that.
    /// </summary>
    const string CODE_0 = @"#include <libdefine.h>
			#include <Studuino.h>
			#include <Arduino.h>
			#include <Servo.h>
			#include <Wire.h>
			#include <MMA8653.h>
			#include <math.h>
			
			#define DCMPWR(n)  (map(n, 1, 10, 80, 255))
			
			#define CONVERT_SENSORVALUE(n)  ((int)((float)(n)*100.0))
			
			#define CONVERT_ACCSENS(n)  ((int)((float)(n)*25.5-128))
			
			#define STATUS_ON    (0)
			#define STATUS_OFF  (1)
			
			Studuino board; // Create Studuino object
			int count=0;
			int values [10];
			int sum;
			float avg;
			const int SERIES_LENGTH=10;
			
			void menu(void);
			void setup(void) {
			  board.InitDCMotorPort(PORT_M1);  // DC motor setting
			  board.InitDCMotorPort(PORT_M2);  // DC motor setting
			  board.InitServomotorPort(PORT_D9);  // Servomotor setting
			  board.InitServomotorPort(PORT_D10);  // Servomotor setting
			  board.InitServomotorPort(PORT_D11);  // Servomotor setting
			  board.InitSensorPort(PORT_A0, PIDPUSHSWITCH);
			  board.InitSensorPort(PORT_A1, PIDPUSHSWITCH);
			  board.InitSensorPort(PORT_A2, PIDPUSHSWITCH);
			  board.InitSensorPort(PORT_A3, PIDPUSHSWITCH);
			  board.InitSensorPort(PORT_A4, PIDIRPHOTOREFLECTOR);
			  board.InitSensorPort(PORT_A6, PIDLIGHTSENSOR);
			  board.InitSensorPort(PORT_A7, PIDSOUNDSENSOR);
			
			  char offset[] = {
				0, 0, 0, 0, 15, 0, 0, 0
			  };
			  board.SetServomotorCalibration(offset);";

    /// <summary>
    /// Closes setup() and opens loop(), so loopCode becomes the body of loop.
    /// </summary>
    const string CODE_1 = @"}
									void loop(void) {";
    const string CODE_2 = @"}";
    string _externalPath;
    const string DIR_NAME = @"\sketch";
    const string FILE_NAME = @"\sketch.ino";
    const string ARDUINO_PATH = @"C:\Program Files (x86)\Arduino\arduino.exe";
    const string UPLOAD_COMMAND = @"--upload ";

    string uploadCommand;
    void Awake()
    {
        _externalPath = Application.persistentDataPath + @"\sketch\sketch.ino";
        // Forward slashes become backslashes, and the path is quoted so a path with spaces stays
        // one argument; for example, "C:/data" gives --upload "C:\data\sketch\sketch.ino".
        uploadCommand = UPLOAD_COMMAND + "\"" + Application.persistentDataPath.Replace('/', '\\') + @"\sketch\sketch.ino""";
        Debug.Log(uploadCommand);
        // Does nothing if the folder already exists; Save needs it to be there before it writes
        // the file.
        Directory.CreateDirectory(Application.persistentDataPath + DIR_NAME);
    }

}
