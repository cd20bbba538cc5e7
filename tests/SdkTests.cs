/*
 * Runs the SDK layer in-process and checks its visible effects: settled futures, files written
 * under a temporary data folder, and the shared static Engine state. The constructor points
 * GAME_DATA at a fresh folder before creating the SDK instance, so files like analytics.log and
 * CrashReport.json appear where the tests read them. Dispose quits the SDK, resets Engine and
 * deletes the folder, so each test starts clean. Some tests call Initialize and then Update;
 * others drive Engine.Step or Engine.Advance, or poll GameRpc.Update, to deliver results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using King.Core.Json;
using King.Core.Future;
using UnityEngine;
using ValleMex;
using ValleMex.Unity;
using ValleMex.Unity.Util;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one at a time, which matters here because Engine and the
/// GAME_DATA variable are process-wide.
/// </summary>
[Collection("Engine")]
public class SdkTests : IDisposable
{
	readonly string m_DataFolder;
	readonly ValleMexUnity m_Sdk;

	public SdkTests()
	{
		m_DataFolder = Path.Combine(Path.GetTempPath(), "sdk-tests-" + Guid.NewGuid().ToString("N"));
		// This must come before the SDK instance is created below, or its files would not land in
		// this test's folder.
		Environment.SetEnvironmentVariable("GAME_DATA", m_DataFolder);
		Directory.CreateDirectory(m_DataFolder);
		m_Sdk = ScriptableObject.CreateInstance<ValleMexUnity>();
	}

	public void Dispose()
	{
		m_Sdk.OnApplicationQuit();
		Engine.Reset();
		if (Directory.Exists(m_DataFolder))
		{
			Directory.Delete(m_DataFolder, true);
		}
	}

	[Fact]
	public void GraphConnectSettlesDoneAndReadsConnectedAfterAnUpdate()
	{
		var controller = new GameObject("ValleMexController").AddComponent<ValleMexController>();
		controller.Config = ScriptableObject.CreateInstance<ValleMexConfiguration>();
		controller.Initialize();
		ConnectionStatus? status = null;

		// Connect does not settle at once: the status and the user id stay unset until Engine.Step
		// runs.
		controller.Graph.Connect(SigninNetwork.Kingdom).Done += result => status = result;
		Assert.Null(status);
		Assert.Equal(0, ValleMex.ValleMex.GetCoreUserId());
		Engine.Step();

		Assert.Equal(ConnectionState.Connected, status.Value.ConnectionState);
		Assert.Equal(ConnectionState.Connected, controller.Graph.ConnectionState);
		Assert.NotEqual(0, ValleMex.ValleMex.GetCoreUserId());
	}

	[Fact]
	public void GameTrackerEventLandsInAnalyticsLogWithItsId()
	{
		m_Sdk.Initialize(new List<InitParameter>());

		GameTracker.TrackSettings(4, 1);

		string line = File.ReadAllLines(Path.Combine(m_DataFolder, "analytics.log")).Last();
		// A line is the numeric event id, a space, then a JSON array that starts with 0 and the
		// install id and ends with the tracked values 4 and 1.
		Assert.StartsWith((int)GameTracker.EventID.Settigns + " [0,\"" + ValleMex.ValleMex.GetInstallId() + "\",", line);
		Assert.EndsWith(",4,1]", line);
	}

	[Fact]
	public void PurchaseIsAnsweredNotPaid()
	{
		m_Sdk.Initialize(new List<InitParameter>());
		PurchaseEvent completed = null;
		m_Sdk.EventDispatcher.AddListener<PurchaseEvent>(e => completed = e);
		bool paid = false;
		int errorCode = 0;

		var purchase = m_Sdk.Store.Purchase(7, "shop");
		purchase.Done += productId => paid = true;
		purchase.Error += (code, message, data) => errorCode = code;
		// The purchase is settled by Update: its future rejects with code -1, and a Complete event
		// with a non-success status is dispatched.
		m_Sdk.Update();

		Assert.False(paid);
		Assert.Equal(-1, errorCode);
		Assert.Equal(PurchaseEventType.Complete, completed.SubType);
		Assert.Equal(7u, completed.ProductId);
		Assert.NotEqual(PurchaseStatus.Success, completed.Status);
	}

	[Fact]
	public void StoreListsNoProducts()
	{
		m_Sdk.Initialize(new List<InitParameter>());
		StoreProduct[] products = null;

		m_Sdk.Store.RequestProductList().Done += store => products = store.Products;
		m_Sdk.Update();

		Assert.Empty(products);
	}

	[Fact]
	public void LoggedExceptionSavesACrashReportAndQuits()
	{
		m_Sdk.Initialize(new List<InitParameter>());

		Debug.LogException(new InvalidOperationException("boom"));

		string report = File.ReadAllText(Path.Combine(m_DataFolder, "CrashReport.json"));
		Assert.Contains("boom", JsonMapper.ToObject<CrashReportData>(report).InternalMessage);
		Assert.True(Engine.HasQuit);
	}

	[Fact]
	public void GameRpcSettlesFromTheServersReplyAndFailsOnAnEmptyReplyOrWhenNothingListens()
	{
		// Binding to port 0 makes the OS pick a free loopback port; the probe is stopped so
		// HttpListener can take that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		var server = new HttpListener();
		server.Prefixes.Add(url);
		server.Start();
		GameRpc.gameServerUrl = url + "jsonrpc";
		GameRpc.jwt = "token";
		int sum = 0;

		GameRpc.JsonRPC<int>("add", 2, 3).Done += value => sum = value;
		// GetContext blocks the test thread until the request arrives, so the RPC is sent without
		// help from this thread.
		HttpListenerContext call = server.GetContext();
		string body = new StreamReader(call.Request.InputStream).ReadToEnd();
		byte[] reply = Encoding.UTF8.GetBytes("{\"jsonrpc\":\"2.0\",\"id\":\"0\",\"result\":5}");
		call.Response.OutputStream.Write(reply, 0, reply.Length);
		call.Response.Close();
		// Polls for up to 500 rounds of 10 ms, about 5 seconds; the reply reaches the Done handler
		// only through GameRpc.Update.
		for (int i = 0; i < 500 && sum == 0; i++, Thread.Sleep(10))
		{
			GameRpc.Update();
		}
		Assert.Equal(5, sum);
		Assert.Contains("\"method\": \"add\"", body);
		Assert.Equal("Bearer token", call.Request.Headers["Authorization"]);

		// An empty reply and a request that nothing answers reject the caller's future.
		string failure = null;
		GameRpc.JsonRPC<int>("add", 1, 1).Error += (code, message, data) => failure = message;
		server.GetContext().Response.Close();
		for (int i = 0; i < 500 && failure == null; i++, Thread.Sleep(10))
		{
			GameRpc.Update();
		}
		Assert.Equal("Empty response", failure);
		server.Stop();

		failure = null;
		// The server is stopped, so nothing listens on the port and this call fails; only the
		// presence of a message is checked.
		GameRpc.JsonRPC<int>("add", 1, 1).Error += (code, message, data) => failure = message;
		for (int i = 0; i < 500 && failure == null; i++, Thread.Sleep(10))
		{
			GameRpc.Update();
		}
		Assert.NotNull(failure);
	}

	[Fact]
	public void PromiseSettlesOnceAndReplaysToLateSubscribers()
	{
		var promise = new Promise<int>();
		int early = 0;
		promise.Future.Done += value => early = value;

		promise.Resolve(3);
		// Only the first settle counts: Resolve(4) and the Reject are ignored, and handlers added
		// later get 3 at once, with no error.
		promise.Resolve(4);
		promise.Reject(1, "too late");
		int late = 0;
		bool rejected = false;
		promise.Future.Done += value => late = value;
		promise.Future.Error += (code, message, data) => rejected = true;

		Assert.Equal(3, early);
		Assert.Equal(3, late);
		Assert.False(rejected);
	}

	[Fact]
	public void CombinedFutureWaitsForAllAndRejectsOnFirstError()
	{
		var first = new Promise<VoidResult>();
		var second = new Promise<VoidResult>();
		bool done = false;
		string error = null;
		var all = Combine.WhenAsVoidResult(first.Future, second.Future);
		all.Done += result => done = true;
		all.Error += (code, message, data) => error = message;

		// With one of two resolved the combined future stays pending, and the second's rejection
		// rejects it with that message.
		first.Resolve(null);
		Assert.False(done);
		second.Reject(2, "second failed");

		Assert.False(done);
		Assert.Equal("second failed", error);
	}

	[Fact]
	public void SharedPromiseContainerEntryTimesOut()
	{
		var container = new SharedPromiseContainer();
		string error = null;
		container.Create<int>(9, 1f).Future.Error += (code, message, data) => error = message;

		// The entry times out after 1 second: at 0.5 s it is still pending, and at 1.5 s it is
		// rejected and removed, so Pop(9) returns null.
		Engine.Advance(0.5f);
		Assert.Null(error);
		Engine.Advance(1f);

		Assert.NotNull(error);
		Assert.Null(container.Pop(9));
	}
}
