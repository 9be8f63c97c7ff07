#!/usr/bin/env bash
# 构建，启动网关替身（密钥文件写进演示的输出目录），等它应答后跑全部测试，最后停掉替身
set -eu
cd "$(dirname "$0")"
dotnet build src/VCodeDecodeTools/Test
dotnet build stubs/Gateway
dotnet stubs/Gateway/bin/Debug/net10.0/Gateway.dll src/VCodeDecodeTools/Test/bin/Debug/net10.0 8089 &
gateway=$!
trap 'kill $gateway' EXIT
for i in $(seq 100); do
  (echo >/dev/tcp/127.0.0.1/8089) 2>/dev/null && break
  sleep 0.2
done
GATEWAY_URL=http://127.0.0.1:8089 dotnet test src/VCodeDecodeTools/Test --no-build
