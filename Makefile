# `make` builds the runtime layout in out/; `make test` also runs the tests there under Mono
# (DISPLAY must name an X server).
OUT := $(CURDIR)/out
RUN := LD_PRELOAD=$(OUT)/libuser32.so MONO_IOMAP=all PATH=$(OUT):$$PATH
XUNIT := $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe

build:
	dotnet build src/DownloaderUI.csproj -o $(OUT)
	dotnet build stubs/isp/isp.csproj -o stubs/isp/bin
	cp stubs/isp/bin/isp.exe $(OUT)/dll/isp.dll
	gcc -shared -fPIC -O2 -o $(OUT)/libuser32.so stubs/user32/user32.c -lX11 -lXRes -lpthread
	cp $(OUT)/libuser32.so $(OUT)/dll/
	cp stubs/cmd.exe $(OUT)/

test: build
	dotnet build tests/Tests.csproj -o $(OUT)
	cd $(OUT) && $(RUN) mono $(XUNIT) Tests.dll -noappdomain

.PHONY: build test
